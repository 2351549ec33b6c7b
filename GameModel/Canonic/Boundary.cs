/*
 * Holds a cyclic, rotatable sequence of vertices and normalizes it. Normalizing drops dead
 * vertices and repeated letter vertices, renames twice-occurring vertices apart, and rotates the
 * sequence to its lowest-ranked rotation. Enumeration and string building both append the shared
 * end-marker vertex after the real vertices, so each written boundary ends with that marker. Child
 * enumeration offers every vertex index, or every index pair, to the child factories. NewBoundary
 * marks a boundary; a deep copy keeps that mark only when connections are copied, and Unmark drops
 * it while keeping the same vertex list.
 */
using GameModel.Drawing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameModel.Canonic
{
    [JsonObject(MemberSerialization.Fields)]
    public class Boundary : VerticesSequence, IDeepCopyable<Boundary>
    {
        /// <summary>
        /// Every boundary returns the same static end marker from Vertex, which GetEnumerator and
        /// BuildString append after the real vertices.
        /// </summary>
        internal Vertex BoundaryEndVertex { get { return Vertex.BoundaryEndVertex; } }

        /// <summary>
        /// Treated as cyclic: Sort rotates it, and DeleteAdjacentVertices compares the last element
        /// with the first.
        /// </summary>
        internal RotatableList<Vertex> Vertices { get; }

        internal Boundary(List<Vertex> vertices)
        {
            Vertices = new RotatableList<Vertex>(vertices);
        }

        /// <summary>
        /// Uses the given list directly without copying, so Unmark's result shares its list with
        /// the NewBoundary it came from.
        /// </summary>
        internal Boundary(RotatableList<Vertex> vertices)
        {
            Vertices = vertices;
        }

        internal void DeleteDeadVertices(List<int> namesToDelete)
        {
            // Removes vertices that report themselves dead, as well as any vertex whose name is in
            // namesToDelete.
            Vertices.RemoveAll(v => v.IsDeadVertex() || namesToDelete.Contains(v.Name));
        }

        /// <summary>
        /// Collapses runs of equal-named letter vertices, including the wrap from last to first;
        /// only the vertex at i is checked for being a letter vertex. Example with names [a, a, b,
        /// a]: the first a is removed, leaving [a, b, a]; then the last a matches the first and is
        /// removed, giving [a, b].
        /// </summary>
        internal override void DeleteAdjacentVertices()
        {
            if (Vertices.Count < 2)
            {
                return;
            }
            bool increaseIterator;
            int i = 0;
            while (i < Vertices.Count)
            {
                increaseIterator = true;
                if (Vertices[i].IsLetterVertex())
                {
                    if (i != Vertices.Count - 1)
                    {
                        if (Vertices[i].Name == Vertices[i + 1].Name)
                        {
                            Vertices.RemoveAt(i);
                            // Not advancing lets the element that moved into position i be
                            // compared with its own successor, so a run of three equal names
                            // shrinks to one.
                            increaseIterator = false;
                        }
                    }
                    else if (Vertices.Count > 1)
                    {
                        // The wrap check runs only when i reaches the last index; after a removal
                        // there, i passes Count and the loop ends.
                        if (Vertices[Vertices.Count - 1].Name == Vertices[0].Name)
                            Vertices.RemoveAt(Vertices.Count - 1);
                    }
                }
                if (increaseIterator)
                    i++;
            }
        }

        internal bool IsEmpty()
        {
            return Vertices.Count == 0;
        }

        internal override void Clear()
        {
            Vertices.Clear();
        }

        /// <summary>
        /// Keeps the rotation that Compare ranks lowest; on ties the earlier start index wins,
        /// because only a strictly smaller result replaces the best. Example: for names [c, a, b]
        /// under an ordering where a &lt; b &lt; c, rotation 1 (a, b, c) wins and the list is
        /// rotated by 1.
        /// </summary>
        internal void Sort()
        {
            if (Vertices.Count < 2)
            {
                return;
            }
            IEnumerable<Vertex> baseEnumerable = Vertices.GetRotation(0);
            int rotationShift = 0;
            for (int i = 1; i < Vertices.Count; i++)
            {
                IEnumerable<Vertex> enumerable = Vertices.GetRotation(i);
                if (Compare(enumerable, baseEnumerable) < 0)
                {
                    baseEnumerable = enumerable;
                    rotationShift = i;
                }
            }
            Vertices.Rotate(rotationShift);
        }

        internal void ReverseOrientation()
        {
            Vertices.Reverse();
        }

        /// <summary>
        /// True only when there is exactly one vertex and that vertex reports being a singleton; an
        /// empty boundary gives false.
        /// </summary>
        internal bool IsSingleton()
        {
            if (Vertices.Count == 1)
            {
                return Vertices[0].IsSingleton();
            }
            return false;
        }

        /// <summary>
        /// Only 2-region or temporary vertices whose name occurs exactly twice are renamed; each
        /// such rename takes the next value of replaceForIndex, starting at 0.
        /// </summary>
        internal void DistinguishVertices()
        {
            int replaceForIndex = 0;
            foreach (Vertex vertex in Vertices)
            {
                if (vertex.Is2RegVertex() || vertex.IsTempVertex())
                {
                    if (GetOccurrencesNumber(vertex) == 2)
                    {
                        DistinguishVerticesWithName(vertex.Name, replaceForIndex);
                        replaceForIndex++;
                    }
                    //Else we don't do anything with this vertex
                }
            }
        }

        internal void Rename1RegVertices()
        {
            Vertex.RenameBoundaryVertices(this, Vertex.RenamingType.Rename1RegionVertices);
        }

        private int GetOccurrencesNumber(Vertex vertex)
        {
            int occurrencesNumber = 0;
            foreach (Vertex otherVertex in Vertices)
            {
                if (otherVertex.Name == vertex.Name)
                    occurrencesNumber++;
            }
            return occurrencesNumber;
        }

        private void DistinguishVerticesWithName(int name, int replaceForIndex)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertex vertex = Vertices[i];
                if (vertex.Name == name)
                {
                    // Every occurrence of the name is replaced in place with a renamed copy built
                    // from the same index.
                    Vertices[i] = vertex.Rename_1RegVertex(replaceForIndex);
                }
            }
        }

        /// <summary>
        /// A one-vertex boundary takes the simple-child path. Otherwise every index pair i &lt;= j
        /// is offered to CreateChild and null results are dropped, so n vertices give n(n+1)/2
        /// attempts, e.g. 6 for 3 vertices.
        /// </summary>
        internal List<SingleBoundaryChild> Compute1BoundaryChildren(Region parentRegion)
        {
            List<SingleBoundaryChild> res = new List<SingleBoundaryChild>();
            if (Vertices.Count == 1) //deal with [x] and [X] special cases
            {
                SingleBoundaryChild child = SingleBoundaryChild.CreateSimpleChild(this);
                if (child != null)
                {
                    res.Add(child);
                }
            }
            else
            {
                for (int i = 0; i < Vertices.Count; i++)
                {
                    for (int j = i; j < Vertices.Count; j++)
                    {
                        SingleBoundaryChild child = SingleBoundaryChild.CreateChild(parentRegion, this, i, j);
                        if (child != null)
                        {
                            res.Add(child);
                        }
                    }
                }
            }
            return res;
        }

        internal List<DoubleBoundaryChild> Compute2BoundaryChildren()
        {
            List<DoubleBoundaryChild> res = new List<DoubleBoundaryChild>();
            for (int i = 0; i < Vertices.Count; i++)
            {
                // Adds one entry per vertex position, exactly as CreateChild returns it.
                res.Add(DoubleBoundaryChild.CreateChild(this, i));
            }
            return res;
        }

        /// <summary>
        /// Yields the real vertices followed by the end marker, so a boundary of n vertices
        /// enumerates n+1 items and an empty one still yields the marker.
        /// </summary>
        public override IEnumerator<Vertex> GetEnumerator()
        {
            foreach (Vertex vertex in Vertices)
            {
                yield return vertex;
            }
            yield return BoundaryEndVertex;
        }

        internal override void BuildString(StringBuilder builder, bool useCompact1Reg, bool useCompact2Reg)
        {
            foreach (Vertex vertex in this.Vertices)
            {
                vertex.AddToBuilder(builder, useCompact1Reg, useCompact2Reg);
            }
            BoundaryEndVertex.AddToBuilder(builder, useCompact1Reg, useCompact2Reg);
        }

        public override string ToString()
        {
            bool useCompact1Reg = true;
            bool useCompact2Reg = true;

            // Both compact forms start allowed; because of the else, a vertex that forbids the
            // 1-region form is not also checked against the 2-region form.
            foreach (Vertex vertex in Vertices)
            {
                if (vertex.ForbidsUsing1RegCompact())
                    useCompact1Reg = false;
                else if (vertex.ForbidsUsing2RegCompact())
                    useCompact2Reg = false;
            }

            StringBuilder builder = new StringBuilder();
            BuildString(builder, useCompact1Reg, useCompact2Reg);
            return builder.ToString();
        }

        public virtual Boundary CreateShallowCopy()
        {
            return new Boundary(Vertices.CreateShallowCopy());
        }

        public virtual Boundary CreateDeepCopy(bool copyWithConnections = false)
        {
            return new Boundary(Vertices.CreateDeepCopy(copyWithConnections));
        }

        /// <summary>
        /// Connection is judged by the first vertex alone; an empty boundary counts as unconnected.
        /// </summary>
        public bool IsConnected()
        {
            if (Vertices.Count == 0)
            {
                return false;
            }
            return Vertices[0].ConnectedBoundary != null;
        }

        public GameModel.Drawing.Boundary GetConnectedBoundary()
        {
            return Vertices.Count == 0 ? null : Vertices[0].ConnectedBoundary;
        }
    }

    internal sealed class NewBoundary : Boundary
    {
        internal NewBoundary(List<Vertex> vertices) : base(vertices)
        {
        }

        /// <summary>
        /// The NewBoundary type, and with it the mark, is kept only when connections are copied; a
        /// plain copy becomes an ordinary Boundary.
        /// </summary>
        public override Boundary CreateDeepCopy(bool copyWithConnections = false)
        {
            List<Vertex> verticesCopy = Vertices.CreateDeepCopy(copyWithConnections);
            if (copyWithConnections)
            {
                return new NewBoundary(verticesCopy);
            }
            return new Boundary(verticesCopy);
        }

        public Boundary Unmark()
        {
            // Passes the RotatableList itself, so the returned Boundary and this one share
            // vertices, and later edits to either list show in both.
            return new Boundary(Vertices);
        }
    }

    internal static class IEnumerableExtensions
    {
        /// <summary>
        /// Copies each element through its own CreateDeepCopy, keeping enumeration order.
        /// </summary>
        public static List<T> CreateDeepCopy<T>(this IEnumerable<T> elements, bool copyWithConnections = false) where T : IDeepCopyable<T>
        {
            List<T> result = new List<T>();
            foreach (T element in elements)
            { 
                result.Add(element.CreateDeepCopy(copyWithConnections));
            }
            return result;
        }
    }
}
