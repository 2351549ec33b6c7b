namespace GameModel
{
    /// <summary>
    /// How a redrawn position was transformed.
    /// </summary>
    public class PositionTransformation
    {
    }
}
