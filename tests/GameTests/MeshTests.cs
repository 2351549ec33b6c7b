/*
 * Builds a polygon input with awkward parts and checks the mesh that Triangulate returns. The
 * input has the unit square, a slit folded back into its border, a circle, a lone vertex and a
 * second vertex at the circle's first point. The checks are that every input vertex is in the mesh
 * and the duplicate is not. The triangle areas must add up to the square's area of 1, and every
 * triangle must be counterclockwise. Each side is marked as a segment exactly when it is an input
 * segment, neighbour links must point back, and free triangles must stay within
 * MoveDrawer.MaximumArea.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameModel;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;
using Xunit;

namespace GameTests
{
    public class MeshTests
    {
        private static List<Vertex> Trace(Func<double, (double, double)> curve, int steps)
        {
            // Samples t = i / steps for i below steps, so t = 1 is left out and a closed curve
            // does not repeat its start. With 80 steps, t runs from 0 to 0.9875.
            return Enumerable.Range(0, steps).Select(i => curve((double)i / steps)).Select(p => new Vertex(p.Item1, p.Item2)).ToList();
        }

        private static double Area(Vertex a, Vertex b, Vertex c)
        {
            // Half the cross product: positive when a, b, c run counterclockwise.
            return ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) / 2;
        }

        /// <summary>
        /// The board traced with small steps, a slit traced there and back into it, a circle
        /// inside, a lone point and a second vertex at a taken place, meshed as MoveDrawer does.
        /// </summary>
        [Fact]
        public void MeshKeepsTheGivenVerticesAndSegmentsAndMeetsTheAreaBound()
        {
            // The unit square traced counterclockwise from (0,0), 20 points per side.
            List<Vertex> board = Trace(t => t < .25 ? (4 * t, 0) : t < .5 ? (1, 4 * t - 1) : t < .75 ? (3 - 4 * t, 1) : (0, 4 - 4 * t), 80);
            // Three points at t 0, 1/3 and 2/3: (0.32, 0.04), (0.36, 0.08) and (0.40, 0.12).
            List<Vertex> slit = Trace(t => (.32 + t * .12, .04 + t * .12), 3);
            // Placed after board[6] at (0.3, 0), the contour runs out along the slit and back,
            // then reuses the board[6] object before going on to the next border point.
            board.InsertRange(7, slit.Concat(new[] { slit[1], slit[0], board[6] }));
            // A circle of radius 0.15 around (0.6, 0.6), 30 points.
            List<Vertex> circle = Trace(t => (.6 + .15 * Math.Cos(2 * Math.PI * t), .6 + .15 * Math.Sin(2 * Math.PI * t)), 30);
            Vertex lone = new Vertex(.3, .7);
            // A new object at circle[0]'s coordinates (0.75, 0.6); the mesh must keep only one
            // vertex there.
            Vertex duplicate = new Vertex(circle[0].X, circle[0].Y);
            Polygon polygon = new Polygon();
            polygon.Add(new Contour(board), false);
            polygon.Add(new Contour(circle), false);
            polygon.Add(lone);
            polygon.Add(duplicate);

            IMesh mesh = polygon.Triangulate();

            // Both directions are stored because a triangle's side may run either way.
            var segments = new HashSet<(Vertex, Vertex)>();
            foreach (List<Vertex> contour in new[] { board, circle })
            {
                for (int i = 0; i < contour.Count; i++)
                {
                    Vertex a = contour[i], b = contour[(i + 1) % contour.Count];
                    // Skips a pair made of the same vertex, which would have no length.
                    if (a != b)
                    {
                        segments.Add((a, b));
                        segments.Add((b, a));
                    }
                }
            }
            HashSet<Vertex> meshVertices = mesh.Triangles.SelectMany(t => new[] { t.GetVertex(0), t.GetVertex(1), t.GetVertex(2) }).ToHashSet();
            Assert.True(board.Concat(circle).Append(lone).ToHashSet().IsSubsetOf(meshVertices));
            Assert.DoesNotContain(duplicate, meshVertices);
            // Areas summing to 1, to 9 places, show that the whole square is covered with no
            // overlap, including inside the circle.
            Assert.Equal(1, mesh.Triangles.Sum(t => Area(t.GetVertex(0), t.GetVertex(1), t.GetVertex(2))), 9);

            foreach (Triangle triangle in mesh.Triangles)
            {
                Assert.True(Area(triangle.GetVertex(0), triangle.GetVertex(1), triangle.GetVertex(2)) > 0);
                for (int i = 0; i < 3; i++)
                {
                    // Side i is opposite vertex i, so its ends are the other two vertices.
                    Vertex p = triangle.GetVertex((i + 1) % 3), q = triangle.GetVertex((i + 2) % 3);
                    Assert.Equal(segments.Contains((p, q)), triangle.GetSegment(i) != null);
                    if (triangle.GetSegment(i) != null)
                    {
                        continue;
                    }
                    ITriangle neighbor = triangle.GetNeighbor(i);
                    Assert.Contains((Triangle)neighbor, mesh.Triangles);
                    // The neighbour's side shared with this triangle is the one opposite its
                    // vertex that is neither p nor q.
                    int opposite = Enumerable.Range(0, 3).Single(j => neighbor.GetVertex(j) != p && neighbor.GetVertex(j) != q);
                    Assert.Same(triangle, neighbor.GetNeighbor(opposite));
                }
                // The area bound applies only to triangles with no side on an input segment.
                if (Enumerable.Range(0, 3).All(i => triangle.GetSegment(i) == null))
                {
                    Assert.True(Area(triangle.GetVertex(0), triangle.GetVertex(1), triangle.GetVertex(2)) <= MoveDrawer.MaximumArea);
                }
            }
        }
    }
}
