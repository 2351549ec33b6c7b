/*
 * Picks which occurrence of a vertex in a polygon borders a given edge point, for polygons that
 * can list one vertex at several indices, and returns -1 when none fits.
 */
using GameModel.Drawing;


namespace GameModel
{
    static class PolygonExtensions
    {
        //Returns the corresponding index in polygon. The index must correspond to the point edgePoint on edge vertex-vertex-at-index-increasedBy-1
        public static int GetCorrespondingIndex(this Polygon borderPolygon, Vertex vertex, RelativePoint edgePoint)
        {
            // A one-vertex polygon has no neighbours to test, so the result is 0 if it holds the
            // vertex and -1 otherwise.
            if (borderPolygon.Length == 1)
            {
                if (borderPolygon[0] != vertex)
                    return -1;
                return 0;
            }

            for (int index = 0; index < borderPolygon.Length; index++)
                if (borderPolygon[index] == vertex)
                {
                    // Neighbours wrap around the polygon: for index 0 of a length-5 polygon, the
                    // previous index is (0 - 1 + 5) % 5 = 4.
                    RelativePoint previousPoint =
                        borderPolygon[(index - 1 + borderPolygon.Length) % borderPolygon.Length].Point;
                    RelativePoint nextPoint = borderPolygon[(index + 1) % borderPolygon.Length].Point;
                    var edgeTripletPosition =
                        RelativePoint.GetPointPositionToTriplet(previousPoint, vertex.Point, nextPoint, edgePoint);
                    if (edgeTripletPosition == RelativePoint.PointTripletPosition.PointOnTheLeft ||
                        edgeTripletPosition == RelativePoint.PointTripletPosition.NotDetermined)
                        return index;
                }

            return -1;
        }
    }
}
