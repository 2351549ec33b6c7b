namespace GameModel
{
    public partial class MoveDrawer
    {
        /// <summary>
        /// A node of the breadth-first search through the mesh.
        /// </summary>
        private interface IBFSNode
        {
        }
    }
}
