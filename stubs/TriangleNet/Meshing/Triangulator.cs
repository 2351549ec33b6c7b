// Own stand-in for the Triangle.NET library: the meshing itself. Delaunay triangulation of all the
// points inside a large enclosing triangle (incremental insertion with Lawson flips), recovery of
// the segments by flips, removal of what is reached from the enclosing triangle without crossing a
// segment, then refinement by circumcentres of triangles that are too big or too thin.
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    internal sealed class Triangulator
    {
        /// <summary>
        /// A working triangle, counterclockwise; neighbour i and segment flag i are the side
        /// opposite vertex i. Triangles are only ever rewritten, never dropped.
        /// </summary>
        private sealed class Tri
        {
            public readonly int[] V = new int[3];
            public readonly Tri[] N = new Tri[3];
            public readonly bool[] S = new bool[3];
            public bool Outside;
            public bool Queued;
            public int Mark;
            public Triangle Result;
        }

        private readonly List<double> xs = new List<double>();
        private readonly List<double> ys = new List<double>();
        private readonly List<Vertex> vertices = new List<Vertex>();
        private readonly List<Tri> vertexTriangle = new List<Tri>();
        private readonly List<Tri> triangles = new List<Tri>();
        private readonly List<(int, int)> segments = new List<(int, int)>();
        private readonly Queue<Tri> refineQueue = new Queue<Tri>();
        private readonly Stack<(Tri, int)> flipStack = new Stack<(Tri, int)>();
        private double extent;
        private bool refining;
        private int stamp;
        private uint random = 2463534242;

        /// <summary>
        /// Collects the vertices, the first instance of each position staying, and the segments,
        /// duplicate and reversed ones counted once.
        /// </summary>
        public Triangulator(Polygon polygon)
        {
            Dictionary<Vertex, int> byInstance = new Dictionary<Vertex, int>(ReferenceEqualityComparer.Instance);
            Dictionary<(double, double), int> byPosition = new Dictionary<(double, double), int>();
            HashSet<(int, int)> keys = new HashSet<(int, int)>();
            foreach (Contour contour in polygon.Contours)
            {
                List<int> chain = new List<int>();
                foreach (Vertex vertex in contour.Points)
                {
                    int index = AddInput(vertex, byInstance, byPosition);
                    if (index >= 0)
                    {
                        chain.Add(index);
                    }
                }
                for (int i = 0; i < chain.Count; i++)
                {
                    int a = chain[i], b = chain[(i + 1) % chain.Count];
                    if (a != b && keys.Add((Math.Min(a, b), Math.Max(a, b))))
                    {
                        segments.Add((a, b));
                    }
                }
            }
            foreach (Vertex vertex in polygon.Points)
            {
                AddInput(vertex, byInstance, byPosition);
            }
        }

        private int AddInput(Vertex vertex, Dictionary<Vertex, int> byInstance, Dictionary<(double, double), int> byPosition)
        {
            if (vertex == null || !double.IsFinite(vertex.X) || !double.IsFinite(vertex.Y))
            {
                return -1;
            }
            if (byInstance.TryGetValue(vertex, out int index))
            {
                return index;
            }
            // Adding 0 turns -0 into 0, so the two zeros are one position.
            (double, double) position = (vertex.X + 0.0, vertex.Y + 0.0);
            if (!byPosition.TryGetValue(position, out index))
            {
                index = AddVertex(vertex);
                byPosition.Add(position, index);
            }
            byInstance.Add(vertex, index);
            return index;
        }

        private int AddVertex(Vertex vertex)
        {
            xs.Add(vertex.X);
            ys.Add(vertex.Y);
            vertices.Add(vertex);
            vertexTriangle.Add(null);
            return vertices.Count - 1;
        }

        public IMesh Run(QualityOptions quality)
        {
            int count = vertices.Count;
            if (count >= 3 && segments.Count > 0)
            {
                Triangulate(count);
                foreach ((int a, int b) in segments)
                {
                    InsertSegment(a, b);
                }
                flipStack.Clear();
                RemoveOutside(count);
                foreach (Tri t in triangles)
                {
                    if (!t.Outside)
                    {
                        PushSides(t);
                    }
                }
                Legalize();
                if (quality != null)
                {
                    Refine(quality, count);
                }
            }
            return Export();
        }

        private void Triangulate(int count)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < count; i++)
            {
                minX = Math.Min(minX, xs[i]);
                maxX = Math.Max(maxX, xs[i]);
                minY = Math.Min(minY, ys[i]);
                maxY = Math.Max(maxY, ys[i]);
            }
            double size = Math.Max(maxX - minX, maxY - minY);
            size = size > 0 ? size : 1;
            extent = size;
            double centerX = (minX + maxX) / 2, centerY = (minY + maxY) / 2;
            int s0 = AddVertex(new Vertex(centerX - 20 * size, centerY - 10 * size));
            int s1 = AddVertex(new Vertex(centerX + 20 * size, centerY - 10 * size));
            int s2 = AddVertex(new Vertex(centerX, centerY + 20 * size));
            Tri first = NewTriangle(false);
            Set(first, s0, s1, s2, null, false, null, false, null, false);

            Tri start = first;
            for (int p = 0; p < count; p++)
            {
                Tri t = Locate(xs[p], ys[p], start);
                int side = -1, zeros = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (OrientSide(t, i, xs[p], ys[p]) == 0)
                    {
                        side = i;
                        zeros++;
                    }
                }
                // Two zeros would mean a vertex at the same position, which the input merged away.
                if (zeros == 0)
                {
                    SplitTriangle(t, p);
                }
                else if (zeros == 1)
                {
                    SplitSide(t, side, p);
                }
                Legalize();
                start = vertexTriangle[p] ?? start;
            }
        }

        /// <summary>
        /// Walks towards the point, across a side it lies beyond, starting from a random side so
        /// that the walk cannot circle; falls back on scanning all triangles.
        /// </summary>
        private Tri Locate(double x, double y, Tri t)
        {
            for (int steps = 0; steps <= 4 * triangles.Count + 10; steps++)
            {
                random ^= random << 13;
                random ^= random >> 17;
                random ^= random << 5;
                int offset = (int)(random % 3), next = -1;
                for (int k = 0; k < 3 && next < 0; k++)
                {
                    int i = (k + offset) % 3;
                    if (OrientSide(t, i, x, y) < 0)
                    {
                        next = i;
                    }
                }
                if (next < 0)
                {
                    return t;
                }
                if (t.N[next] == null)
                {
                    break;
                }
                t = t.N[next];
            }
            foreach (Tri candidate in triangles)
            {
                if (OrientSide(candidate, 0, x, y) >= 0 && OrientSide(candidate, 1, x, y) >= 0 && OrientSide(candidate, 2, x, y) >= 0)
                {
                    return candidate;
                }
            }
            return t;
        }

        /// <summary>
        /// Recovers the segment piece by piece: a vertex lying exactly on it splits it there.
        /// </summary>
        private void InsertSegment(int a, int b)
        {
            if (vertexTriangle[a] == null || vertexTriangle[b] == null)
            {
                return;
            }
            for (int guard = 0; a >= 0 && a != b && guard < vertices.Count; guard++)
            {
                a = RecoverSegment(a, b);
            }
        }

        /// <summary>
        /// Makes a side of the segment from a towards b and returns its far end, which is b or the
        /// first vertex on the way; -1 when an earlier segment crosses it. The sides it crosses are
        /// flipped until none does (Sloan's method).
        /// </summary>
        private int RecoverSegment(int a, int b)
        {
            if (MarkSegment(a, b))
            {
                return b;
            }
            Tri t = vertexTriangle[a];
            int left = -1, right = -1, side = -1;
            for (int guard = 0; t != null && guard < triangles.Count && side < 0; guard++)
            {
                int k = IndexOf(t, a), q = t.V[(k + 1) % 3], r = t.V[(k + 2) % 3];
                int oq = Orient(a, q, b), or = Orient(a, r, b);
                if (oq == 0 && Ahead(a, q, b))
                {
                    return MarkSegment(a, q) ? q : -1;
                }
                if (or == 0 && Ahead(a, r, b))
                {
                    return MarkSegment(a, r) ? r : -1;
                }
                if (oq > 0 && or < 0)
                {
                    right = q;
                    left = r;
                    side = k;
                }
                else
                {
                    t = t.N[(k + 1) % 3];
                }
            }
            if (side < 0)
            {
                return -1;
            }

            List<(int, int)> crossing = new List<(int, int)>();
            int end = b;
            while (true)
            {
                if (t.S[side])
                {
                    return -1;
                }
                crossing.Add((left, right));
                Tri n = t.N[side];
                if (n == null)
                {
                    return -1;
                }
                int s = n.V[IndexOf(n, t)];
                if (s == b)
                {
                    break;
                }
                int o = Orient(a, b, s);
                if (o == 0)
                {
                    end = s;
                    break;
                }
                if (o > 0)
                {
                    side = IndexOf(n, left);
                    left = s;
                }
                else
                {
                    side = IndexOf(n, right);
                    right = s;
                }
                t = n;
            }

            Queue<(int, int)> queue = new Queue<(int, int)>(crossing);
            for (int guard = 0; queue.Count > 0; guard++)
            {
                if (guard > 1000 + 100 * crossing.Count)
                {
                    return -1;
                }
                (int u, int v) = queue.Dequeue();
                if (!FindSide(u, v, out Tri f, out int i))
                {
                    continue;
                }
                Tri n = f.N[i];
                int j = IndexOf(n, f), p = f.V[i], d = n.V[j];
                if (Orient(p, d, u) * Orient(p, d, v) >= 0)
                {
                    queue.Enqueue((u, v));
                    continue;
                }
                Flip(f, i, n, j);
                if (p != a && p != end && d != a && d != end && Orient(a, end, p) * Orient(a, end, d) < 0)
                {
                    queue.Enqueue((p, d));
                }
            }
            return MarkSegment(a, end) ? end : -1;
        }

        private bool Ahead(int a, int q, int b)
        {
            return (xs[q] - xs[a]) * (xs[b] - xs[a]) + (ys[q] - ys[a]) * (ys[b] - ys[a]) > 0;
        }

        private bool MarkSegment(int u, int v)
        {
            if (!FindSide(u, v, out Tri t, out int i))
            {
                return false;
            }
            t.S[i] = true;
            Tri n = t.N[i];
            n.S[IndexOf(n, t)] = true;
            return true;
        }

        /// <summary>
        /// Finds the triangle holding the side u-v by turning around u; i is the side's index.
        /// </summary>
        private bool FindSide(int u, int v, out Tri t, out int i)
        {
            Tri start = vertexTriangle[u];
            t = start;
            for (int guard = 0; t != null && guard < triangles.Count; guard++)
            {
                int k = IndexOf(t, u);
                if (t.V[(k + 1) % 3] == v)
                {
                    i = (k + 2) % 3;
                    return true;
                }
                if (t.V[(k + 2) % 3] == v)
                {
                    i = (k + 1) % 3;
                    return true;
                }
                t = t.N[(k + 1) % 3];
                if (t == start)
                {
                    break;
                }
            }
            i = -1;
            return false;
        }

        /// <summary>
        /// Marks outside every triangle reached from the enclosing triangle's corners without
        /// crossing a segment.
        /// </summary>
        private void RemoveOutside(int count)
        {
            Queue<Tri> queue = new Queue<Tri>();
            foreach (Tri t in triangles)
            {
                if (t.V[0] >= count || t.V[1] >= count || t.V[2] >= count)
                {
                    t.Outside = true;
                    queue.Enqueue(t);
                }
            }
            while (queue.Count > 0)
            {
                Tri t = queue.Dequeue();
                for (int i = 0; i < 3; i++)
                {
                    Tri n = t.N[i];
                    if (!t.S[i] && n != null && !n.Outside)
                    {
                        n.Outside = true;
                        queue.Enqueue(n);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts circumcentres of triangles bigger than the area bound or with an angle below
        /// the angle bound; a triangle whose circumcentre cannot be used (see TryInsert) is left
        /// as it is, until a change to it queues it again. SteinerPoints 0 means no limit but an
        /// internal bound, so refinement always ends.
        /// </summary>
        private void Refine(QualityOptions quality, int count)
        {
            double maxArea = quality.MaximumArea;
            // Beyond about 34 degrees refinement need not end, so a bigger bound is taken as 40.
            double angle = Math.Min(quality.MinimumAngle, 40) * Math.PI / 180;
            if (maxArea <= 0 && angle <= 0)
            {
                return;
            }
            double ratio = angle > 0 ? 1 / (4 * Math.Sin(angle) * Math.Sin(angle)) : double.PositiveInfinity;
            int limit = quality.SteinerPoints > 0 ? quality.SteinerPoints : Math.Max(20000, 50 * count);
            // A side shorter than this (squared) is a tiny feature, such as two nearly coincident
            // vertices: thin triangles on it are left, else points would pile up towards it.
            double tiny = 1e-8 * extent * extent;
            refining = true;
            foreach (Tri t in triangles)
            {
                Enqueue(t);
            }
            for (int added = 0; refineQueue.Count > 0 && added < limit;)
            {
                Tri t = refineQueue.Dequeue();
                t.Queued = false;
                if (t.Outside)
                {
                    continue;
                }
                double ax = xs[t.V[0]], ay = ys[t.V[0]];
                double bx = xs[t.V[1]] - ax, by = ys[t.V[1]] - ay, cx = xs[t.V[2]] - ax, cy = ys[t.V[2]] - ay;
                double cross = bx * cy - by * cx;
                if (cross <= 0)
                {
                    continue;
                }
                double b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
                double ux = (cy * b2 - by * c2) / (2 * cross), uy = (bx * c2 - cx * b2) / (2 * cross);
                double r2 = ux * ux + uy * uy;
                double shortest = Math.Min(Math.Min(b2, c2), (bx - cx) * (bx - cx) + (by - cy) * (by - cy));
                if ((maxArea > 0 && cross / 2 > maxArea) || (r2 > ratio * shortest && shortest > tiny))
                {
                    if (TryInsert(t, ax + ux, ay + uy, r2))
                    {
                        added++;
                    }
                }
            }
            refining = false;
            refineQueue.Clear();
        }

        /// <summary>
        /// Inserts the circumcentre (x, y) of t, whose radius is the root of r2, unless it is not
        /// reached from t without crossing a segment, lies on a segment or a vertex, lies in the
        /// diametral lens of a segment that it would join, or is nearer than half the radius to a
        /// vertex that it would join.
        /// </summary>
        private bool TryInsert(Tri t, double x, double y, double r2)
        {
            if (!double.IsFinite(x) || !double.IsFinite(y))
            {
                return false;
            }
            // Walks along the line from the centroid, leaving each triangle by a side that the
            // point lies beyond and that the line crosses.
            double sx = (xs[t.V[0]] + xs[t.V[1]] + xs[t.V[2]]) / 3, sy = (ys[t.V[0]] + ys[t.V[1]] + ys[t.V[2]]) / 3;
            for (int steps = 0; ; steps++)
            {
                if (steps > triangles.Count)
                {
                    return false;
                }
                int exit = -1;
                for (int i = 0; i < 3; i++)
                {
                    int p = t.V[(i + 1) % 3], q = t.V[(i + 2) % 3];
                    if (OrientSide(t, i, x, y) < 0)
                    {
                        int sp = Predicates.Orient(sx, sy, x, y, xs[p], ys[p]);
                        int sq = Predicates.Orient(sx, sy, x, y, xs[q], ys[q]);
                        if (exit < 0 || sp * sq <= 0)
                        {
                            exit = i;
                        }
                    }
                }
                if (exit < 0)
                {
                    break;
                }
                if (t.S[exit] || t.N[exit] == null || t.N[exit].Outside)
                {
                    return false;
                }
                t = t.N[exit];
            }

            int side = -1, zeros = 0;
            for (int i = 0; i < 3; i++)
            {
                if (OrientSide(t, i, x, y) == 0)
                {
                    side = i;
                    zeros++;
                }
            }
            if (zeros > 1 || (zeros == 1 && (t.S[side] || t.N[side] == null || t.N[side].Outside)))
            {
                return false;
            }

            // The triangles whose circumcircle holds the point: the new vertex will join their corners.
            stamp++;
            List<Tri> cavity = new List<Tri> { t };
            t.Mark = stamp;
            if (zeros == 1)
            {
                cavity.Add(t.N[side]);
                t.N[side].Mark = stamp;
            }
            for (int c = 0; c < cavity.Count; c++)
            {
                Tri u = cavity[c];
                for (int i = 0; i < 3; i++)
                {
                    int p = u.V[(i + 1) % 3], q = u.V[(i + 2) % 3];
                    Tri n = u.N[i];
                    if (u.S[i] && Encroaches(p, q, x, y))
                    {
                        return false;
                    }
                    if (!u.S[i] && n != null && !n.Outside && n.Mark != stamp && InCircle(n, x, y) > 0)
                    {
                        n.Mark = stamp;
                        cavity.Add(n);
                    }
                    double dx = xs[u.V[i]] - x, dy = ys[u.V[i]] - y;
                    if (dx * dx + dy * dy < r2 / 4)
                    {
                        return false;
                    }
                }
            }

            int vertex = AddVertex(new Vertex(x, y));
            if (zeros == 0)
            {
                SplitTriangle(t, vertex);
            }
            else
            {
                SplitSide(t, side, vertex);
            }
            Legalize();
            return true;
        }

        /// <summary>
        /// Whether the point lies in the segment's diametral lens, where it sees the segment
        /// under 120 degrees or more: a vertex there would crowd the segment.
        /// </summary>
        private bool Encroaches(int p, int q, double x, double y)
        {
            double px = xs[p] - x, py = ys[p] - y, qx = xs[q] - x, qy = ys[q] - y;
            double dot = px * qx + py * qy;
            return dot <= 0 && 4 * dot * dot >= (px * px + py * py) * (qx * qx + qy * qy);
        }

        private IMesh Export()
        {
            Mesh mesh = new Mesh();
            foreach (Tri t in triangles)
            {
                if (!t.Outside)
                {
                    t.Result = new Triangle();
                    for (int i = 0; i < 3; i++)
                    {
                        t.Result.vertices[i] = vertices[t.V[i]];
                    }
                    mesh.Triangles.Add(t.Result);
                }
            }
            Dictionary<(int, int), Segment> made = new Dictionary<(int, int), Segment>();
            foreach (Tri t in triangles)
            {
                if (t.Outside)
                {
                    continue;
                }
                for (int i = 0; i < 3; i++)
                {
                    t.Result.neighbors[i] = t.N[i] != null && !t.N[i].Outside ? t.N[i].Result : null;
                    if (t.S[i])
                    {
                        int p = t.V[(i + 1) % 3], q = t.V[(i + 2) % 3];
                        (int, int) key = (Math.Min(p, q), Math.Max(p, q));
                        if (!made.TryGetValue(key, out Segment segment))
                        {
                            segment = new Segment(vertices[key.Item1], vertices[key.Item2]);
                            made.Add(key, segment);
                        }
                        t.Result.segments[i] = segment;
                    }
                }
            }
            return mesh;
        }

        private void SplitTriangle(Tri t, int p)
        {
            int a = t.V[0], b = t.V[1], c = t.V[2];
            Tri na = t.N[0], nb = t.N[1], nc = t.N[2];
            bool sa = t.S[0], sb = t.S[1], sc = t.S[2];
            Tri t2 = NewTriangle(t.Outside), t3 = NewTriangle(t.Outside);
            Set(t, p, b, c, na, sa, t2, false, t3, false);
            Set(t2, p, c, a, nb, sb, t3, false, t, false);
            Set(t3, p, a, b, nc, sc, t, false, t2, false);
            Replace(nb, c, a, t2);
            Replace(nc, a, b, t3);
            flipStack.Push((t, 0));
            flipStack.Push((t2, 0));
            flipStack.Push((t3, 0));
        }

        /// <summary>
        /// Puts p on side i of t, which splits t and its neighbour in two each.
        /// </summary>
        private void SplitSide(Tri t, int i, int p)
        {
            int a = t.V[i], b = t.V[(i + 1) % 3], c = t.V[(i + 2) % 3];
            Tri n = t.N[i];
            int j = IndexOf(n, t), d = n.V[j];
            bool s = t.S[i];
            Tri na = t.N[(i + 1) % 3], nb = t.N[(i + 2) % 3], nc = n.N[(j + 1) % 3], nd = n.N[(j + 2) % 3];
            bool sa = t.S[(i + 1) % 3], sb = t.S[(i + 2) % 3], sc = n.S[(j + 1) % 3], sd = n.S[(j + 2) % 3];
            Tri t2 = NewTriangle(t.Outside), n2 = NewTriangle(n.Outside);
            Set(t, p, a, b, nb, sb, n2, s, t2, false);
            Set(t2, p, c, a, na, sa, t, false, n, s);
            Set(n, p, d, c, nd, sd, t2, s, n2, false);
            Set(n2, p, b, d, nc, sc, n, false, t, s);
            Replace(na, c, a, t2);
            Replace(nc, b, d, n2);
            flipStack.Push((t, 0));
            flipStack.Push((t2, 0));
            flipStack.Push((n, 0));
            flipStack.Push((n2, 0));
        }

        /// <summary>
        /// Swaps the side opposite t.V[i] for the other diagonal of the two triangles (n holds
        /// the far corner at j), and stacks the four outer sides to be checked.
        /// </summary>
        private void Flip(Tri t, int i, Tri n, int j)
        {
            int p = t.V[i], b = t.V[(i + 1) % 3], c = t.V[(i + 2) % 3], d = n.V[j];
            Tri tb = t.N[(i + 1) % 3], tc = t.N[(i + 2) % 3], nc = n.N[(j + 1) % 3], nb = n.N[(j + 2) % 3];
            bool stb = t.S[(i + 1) % 3], stc = t.S[(i + 2) % 3], snc = n.S[(j + 1) % 3], snb = n.S[(j + 2) % 3];
            Set(t, p, b, d, nc, snc, n, false, tc, stc);
            Set(n, p, d, c, nb, snb, tb, stb, t, false);
            Replace(nc, b, d, t);
            Replace(tb, c, p, n);
            flipStack.Push((t, 0));
            flipStack.Push((t, 2));
            flipStack.Push((n, 0));
            flipStack.Push((n, 1));
        }

        /// <summary>
        /// Lawson's flips: every stacked side that is no segment and whose far corner lies inside
        /// the triangle's circumcircle is flipped.
        /// </summary>
        private void Legalize()
        {
            while (flipStack.Count > 0)
            {
                (Tri t, int i) = flipStack.Pop();
                Tri n = t.N[i];
                if (t.S[i] || n == null)
                {
                    continue;
                }
                int j = IndexOf(n, t);
                if (InCircle(t, xs[n.V[j]], ys[n.V[j]]) > 0)
                {
                    Flip(t, i, n, j);
                }
            }
        }

        private void PushSides(Tri t)
        {
            for (int i = 0; i < 3; i++)
            {
                flipStack.Push((t, i));
            }
        }

        private Tri NewTriangle(bool outside)
        {
            Tri t = new Tri { Outside = outside };
            triangles.Add(t);
            return t;
        }

        private void Set(Tri t, int a, int b, int c, Tri na, bool sa, Tri nb, bool sb, Tri nc, bool sc)
        {
            t.V[0] = a;
            t.V[1] = b;
            t.V[2] = c;
            t.N[0] = na;
            t.N[1] = nb;
            t.N[2] = nc;
            t.S[0] = sa;
            t.S[1] = sb;
            t.S[2] = sc;
            vertexTriangle[a] = t;
            vertexTriangle[b] = t;
            vertexTriangle[c] = t;
            if (refining)
            {
                Enqueue(t);
            }
        }

        private void Enqueue(Tri t)
        {
            if (!t.Outside && !t.Queued)
            {
                t.Queued = true;
                refineQueue.Enqueue(t);
            }
        }

        /// <summary>
        /// Points x's side u-v at the triangle that now holds it.
        /// </summary>
        private static void Replace(Tri x, int u, int v, Tri t)
        {
            if (x == null)
            {
                return;
            }
            for (int j = 0; j < 3; j++)
            {
                if (x.V[j] != u && x.V[j] != v)
                {
                    x.N[j] = t;
                    return;
                }
            }
        }

        private static int IndexOf(Tri t, int vertex)
        {
            for (int k = 0; k < 3; k++)
            {
                if (t.V[k] == vertex)
                {
                    return k;
                }
            }
            return -1;
        }

        private static int IndexOf(Tri t, Tri neighbor)
        {
            for (int k = 0; k < 3; k++)
            {
                if (t.N[k] == neighbor)
                {
                    return k;
                }
            }
            return -1;
        }

        private int Orient(int a, int b, int c)
        {
            return Predicates.Orient(xs[a], ys[a], xs[b], ys[b], xs[c], ys[c]);
        }

        /// <summary>
        /// Positive when the point is on the inner side of side i of t.
        /// </summary>
        private int OrientSide(Tri t, int i, double x, double y)
        {
            int p = t.V[(i + 1) % 3], q = t.V[(i + 2) % 3];
            return Predicates.Orient(xs[p], ys[p], xs[q], ys[q], x, y);
        }

        private int InCircle(Tri t, double x, double y)
        {
            int a = t.V[0], b = t.V[1], c = t.V[2];
            return Predicates.InCircle(xs[a], ys[a], xs[b], ys[b], xs[c], ys[c], x, y);
        }
    }
}
