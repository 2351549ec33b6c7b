/*
 * Picks one move from a solver's list of weighted best moves, and turns such lists back into plain
 * children. ChooseMove sorts entries by weight: weight zero counts as losing and a positive weight
 * as winning. If any winning entry exists, one is drawn with probability proportional to its
 * weight; otherwise a losing entry is drawn uniformly. ToPositionsChildren drops the weights and
 * keeps the list order.
 */
using System;
using System.Collections.Generic;
using GameModel.Canonic;

namespace GameModel
{
    public static class BestMoveListExtensions
    {
        public static (Position, Move) ChooseMove(this List<BestMove> bestMoves)
        {
            // An empty list yields (null, null) rather than throwing, so callers must check both
            // parts.
            if (bestMoves.Count == 0)
            {
                return (null, null);
            }
            
            var weightsSum = 0;

            var lossBestMoves = new List<BestMove>();
            var winBestMoves = new List<BestMove>();
            foreach (var bestMove in bestMoves)
            {
                var value = bestMove.Value;

                if (value == 0)
                {
                    lossBestMoves.Add(bestMove);
                    continue;
                }

                winBestMoves.Add(bestMove);
                weightsSum += value;
            }

            var random = new Random();
            if (winBestMoves.Count != 0) // I can win
            {
                var moveChoice = random.Next(1, weightsSum + 1); // it should not return 0 (it is not possible to win if there is only loss moves)
                // Example: weights 1 and 3 give weightsSum 4; moveChoice 1 selects the first move,
                // and 2 to 4 select the second.
                var cumulativeWeight = 0;
                foreach (var bestMove in winBestMoves)
                {
                    cumulativeWeight += bestMove.Value;
                    if (moveChoice <= cumulativeWeight)
                    {
                        return (bestMove.ChosenChild, bestMove.ChosenChild.CorrespondingMove);
                    }
                }
            }
            else
            {
                // With no positive weights every entry is equally likely; Next excludes its upper
                // bound, so the index stays in range.
                var moveChoice = random.Next(0, lossBestMoves.Count);
                var chosenBestMove = lossBestMoves[moveChoice];
                return (chosenBestMove.ChosenChild, chosenBestMove.ChosenChild.CorrespondingMove);
            }
            
            throw new Exception("Invalid code reached.");

        }

        internal static List<PositionChild> ToPositionsChildren(this List<BestMove> bestMoves)
        {
            var list = new List<PositionChild>(bestMoves.Count);
            foreach (var bestMove in bestMoves)
            {
                list.Add(bestMove.ChosenChild);
            }

            return list;
        }
    }
}
