using GameModel.Canonic;

namespace GameModel
{
    /// <summary>
    /// A candidate child position together with a weight. A weight of 0 marks a losing move in
    /// ChooseMove, and any positive weight marks a winning one.
    /// </summary>
    public struct BestMove
    {
        /// <summary>
        /// Win - the player has a strategy such that no matter what the opponent does, the player will win.
        /// Loss - the player will lose if the opponent also plays optimally
        /// </summary>
        public enum Outcome
        {
            Win,
            Loss
        }
        
        /// <summary>
        /// Default value of a move.
        /// </summary>
        private const int defaultValue = 1;

        internal PositionChild ChosenChild { get; }
        internal int Value { get; }

        /// <summary>
        /// With the default weight of 1, every winning child is equally likely in ChooseMove.
        /// </summary>
        internal BestMove(PositionChild chosenChild, int value = defaultValue)
        {
            ChosenChild = chosenChild;
            Value = value;
        }
    }
}
