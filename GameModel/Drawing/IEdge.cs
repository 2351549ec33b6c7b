/*
 * Describes an edge as an enumerable run of vertices from a starting to an ending game vertex
 * through inner vertices, which can be split into small edges, reversed and linked to parent
 * boundaries.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameModel.Drawing {
    [JsonObject(MemberSerialization.Fields)]
    internal interface IEdge: IEnumerable<Vertex> {
        GameVertex StartingVertex { get; }
        GameVertex EndingVertex { get; }
        IReadOnlyList<Vertex> InnerVertices { get; }
        SmallEdge GetFirstSmallEdge();
        SmallEdge GetLastSmallEdge();
        void AddParent(Boundary boundary);
        IEnumerable<SmallEdge> GetSmallEdges();
        IEdge Reverse();
        bool ReverseIgnoringEquals(IEdge edge);
        bool IsEmptyEdge();
    }
}
