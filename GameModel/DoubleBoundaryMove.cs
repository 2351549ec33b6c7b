/*
 * Represents a move joining two vertices within a surrounding region; two such moves correspond
 * when their regions compare equal and their endpoints correspond in either order.
 */
using GameModel.Drawing;

namespace GameModel {
  public class DoubleBoundaryMove : Move {
    public DoubleBoundaryMove(Region surroundingRegion, VertexIndex first, VertexIndex second) : base(surroundingRegion, first, second) {

    }

    public override bool CorrespondsTo(Move move) {
      if (!(move is DoubleBoundaryMove DBMove)) return false;

      if (SurroundingRegion != DBMove.SurroundingRegion) return false;

      if(First.CorrespondsTo(DBMove.First) && Second.CorrespondsTo(DBMove.Second)) {
        return true;
      }

      // Endpoint order is ignored, so a move from A to B also matches one from B to A.
      if (First.CorrespondsTo(DBMove.Second) && Second.CorrespondsTo(DBMove.First)) {
        return true;
      }

      return false;
    }
  }
}
