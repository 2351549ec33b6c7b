/*
 * Wraps each child in a best move with the default weight, keeping the order, so ChooseMove picks
 * among them uniformly.
 */
using System.Collections.Generic;
using GameModel.Canonic;

namespace GameModel
{
    internal static class PositionChildrenListExtensions
    {
        public static List<BestMove> ToBestMoves(this List<PositionChild> children)
        {
            var list = new List<BestMove>(children.Count);
            foreach (var child in children)
            {
                list.Add(new BestMove(child));
            }

            return list;
        }
    }
}
