/*
 * Keeps a canonic position in step with the drawing after a move has been made on the drawing.
 * Each Synchronize call first reconnects canonic 2-vertices to the move's vertex indices. It then
 * replaces the position's lands with those of the canonic child whose move corresponds to the
 * drawing move. Next it connects that child's New regions, New boundaries and child 3-vertices to
 * the drawing regions and vertex indices given in the sync info, and finally simplifies the
 * position. Merge-boundary moves, where the two new regions hold at most two lives together, take
 * a separate path that binds the first live vertices directly. State lives only in the
 * CanonicPosition given to the constructor, which the methods edit in place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameModel
{
    /// <summary>
    /// Synchronizes a canonic Position with drawing structures.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal class StructuresSynchronizer
    {
        /// <summary>
        /// The canonic position to which it is trying to sync the drawing structures.
        /// </summary>
        internal Canonic.Position CanonicPosition { get; }


        public StructuresSynchronizer(Canonic.Position canonicPosition)
        {
            this.CanonicPosition = canonicPosition;
        }

        /// <summary>
        /// Synchronizes drawing structures to the state before a double boundary move that is provided in the info structure.
        /// </summary>
        public void Synchronize(DBSyncInfo info)
        {
            // Order matters: InsertMove swaps in the child's lands, which hold the New regions and
            // child 3-vertices that the sync step searches for. Simplify runs only after they have
            // been connected.
            InsertMove(info.Move);
            SyncAfterDBMove(info);
            this.CanonicPosition.Simplify();
        }

        /// <summary>
        /// Synchronizes drawing structures to the state before a single boundary move that is provided in the info structure.
        /// </summary>
        public void Synchronize(SBSyncInfo info)
        {
            InsertMove(info.Move);
            SyncAfterSBMove(info);
            this.CanonicPosition.Simplify();
        }

        /// <summary>
        /// Picks the first child whose corresponding move CorrespondsTo the drawing move, then
        /// falls back to the looser search in FindUnpairedMergedBoundaryChild, and throws when both
        /// fail.
        /// </summary>
        private void InsertMove(Move move)
        {
            // Runs before the children are computed, so the 2-vertices they are built from already
            // point at move.First and move.Second.
            SyncMergedVerticesWithMove(move);
            List<Canonic.PositionChild> children = this.CanonicPosition.ComputeChildren(true, false, false);

            Canonic.PositionChild matchingChild = null;
            foreach (Canonic.PositionChild child in children)
            {
                if (child.CorrespondingMove.CorrespondsTo(move))
                {
                    matchingChild = child;
                    break;
                }
            }
            if (matchingChild == null)
            {
                matchingChild = FindUnpairedMergedBoundaryChild(move, children);
            }
            if (matchingChild != null)
            {
                // The existing position object is cleared and given the child's lands, so
                // CanonicPosition keeps the same reference.
                this.CanonicPosition.Clear();
                this.CanonicPosition.Lands = matchingChild.Lands;
            } else
            {
                throw new Exception("No corresponding child found.");
            }
        }

        /// <summary>
        /// After merging two boundaries to make a move, 3-vertices in the canonic position needs to be updated to point to the new position of the game vertices.
        /// </summary>
        /// <param name="move">The move that was made.</param>
        private void SyncMergedVerticesWithMove(Move move)
        {
            // The two move indices are resolved to game vertices so that a 2-vertex reached
            // through any boundary and index that leads to the same game vertex is matched.
            Drawing.GameVertex firstVertex = move.First.ParentBoundary.GameVerticesChain[move.First.Index];
            Drawing.GameVertex secondVertex = move.Second.ParentBoundary.GameVerticesChain[move.Second.Index];

            foreach (Canonic.Land land in this.CanonicPosition.Lands)
            {
                foreach (Canonic.Region region in land.Regions)
                {
                    foreach (Canonic.Boundary boundary in region.Boundaries)
                    {
                        for (int i = 0; i < boundary.Vertices.Count; i++)
                        {
                            Canonic.Vertex vertex = boundary.Vertices[i];
                            // This is evaluated for every canonic vertex before the 2-vertex test,
                            // so every vertex here needs a connected boundary with a valid index.
                            Drawing.GameVertex connectedVertex = vertex.ConnectedBoundary.GameVerticesChain[vertex.ConnectedIndex];
                            if (vertex.Is_2Vertex())
                            {
                                // When both move indices lead to the same game vertex, the first
                                // branch always wins and every match is connected to move.First.
                                if (connectedVertex == firstVertex)
                                {
                                    boundary.Vertices[i] = vertex.ToConnected(move.First);
                                }
                                else if (connectedVertex == secondVertex)
                                {
                                    boundary.Vertices[i] = vertex.ToConnected(move.Second);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two passes. The first accepts a child in the same surrounding region whose First and
        /// Second indices equal the move's, in that order. The second ignores the region and
        /// matches the pair of game vertices in either order. Returns null when neither pass
        /// matches.
        /// </summary>
        private Canonic.PositionChild FindUnpairedMergedBoundaryChild(Move move, List<Canonic.PositionChild> children)
        {
            VertexIndex moveFirst = move.First;
            VertexIndex moveSecond = move.Second;

            //For correct boundary merge and singleton moves
            foreach (Canonic.PositionChild child in children)
            {
                Move childMove = child.CorrespondingMove;
                if (move.SurroundingRegion == childMove.SurroundingRegion)
                {
                    VertexIndex childFirst = childMove.First;
                    VertexIndex childSecond = childMove.Second;
                    if (moveFirst.Equals(childFirst) && moveSecond.Equals(childSecond))
                    {
                        Console.WriteLine("?????????????????????????????????????????????");
                        Console.WriteLine("?????????????????????????????????????????????");
                        Console.WriteLine("?????                                   ?????");
                        Console.WriteLine("?????                                   ?????");
                        Console.WriteLine("?????  UNPAIRED MERGED CHILD - TYPE A   ?????");
                        Console.WriteLine("?????                                   ?????");
                        Console.WriteLine("?????                                   ?????");
                        Console.WriteLine("?????????????????????????????????????????????");
                        Console.WriteLine("?????????????????????????????????????????????");
                        return child;
                    }
                }
            }

            //For incorrect boundary merge moves (on same boundaries)
            Drawing.Vertex drawingMoveFirst = move.First.ParentBoundary.GameVerticesChain[move.First.Index];
            Drawing.Vertex drawingMoveSecond = move.Second.ParentBoundary.GameVerticesChain[move.Second.Index];
            // This pass resolves every child's move indices through the drawing chains, so a child
            // reaching the same two game vertices through other boundaries, or in swapped order,
            // is accepted.
            foreach (Canonic.PositionChild child in children)
            {
                Move childMove = child.CorrespondingMove;

                Drawing.Vertex drawingChildFirst = childMove.First.ParentBoundary.GameVerticesChain[childMove.First.Index];
                Drawing.Vertex drawingChildSecond = childMove.Second.ParentBoundary.GameVerticesChain[childMove.Second.Index];

                if ((drawingMoveFirst == drawingChildFirst && drawingMoveSecond == drawingChildSecond)
                    || (drawingMoveFirst == drawingChildSecond && drawingMoveSecond == drawingChildFirst))
                {
                    Console.WriteLine("?????????????????????????????????????????????");
                    Console.WriteLine("?????????????????????????????????????????????");
                    Console.WriteLine("?????                                   ?????");
                    Console.WriteLine("?????                                   ?????");
                    Console.WriteLine("?????  UNPAIRED MERGED CHILD - TYPE B   ?????");
                    Console.WriteLine("?????                                   ?????");
                    Console.WriteLine("?????                                   ?????");
                    Console.WriteLine("?????????????????????????????????????????????");
                    Console.WriteLine("?????????????????????????????????????????????");
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Syncs position's regions and vertices after a double boundary move was performed on a drawing position.
        /// </summary>
        /// <param name="info">The information about the change in the drawing structures.</param>
        private void SyncAfterDBMove(DBSyncInfo info)
        {
            // The merge-boundary path, when it applies, replaces the whole ordinary sync.
            bool solvedBoundaryMerge = TrySolveDBMergeBoundaryMove(info);
            if (solvedBoundaryMerge)
            {
                return;
            }
            foreach (Canonic.Land land in this.CanonicPosition.Lands)
            {
                for (int i = 0; i < land.Regions.Count; i++)
                {
                    Canonic.Region region = land.Regions[i];
                    if (region is Canonic.NewRegion)
                    {
                        land.Regions[i] = SyncDBRegion(region, info);
                        // Returns after the first NewRegion in any land, so at most one region is
                        // reconnected by this path.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Synchronizes the specified canonic region after a double boundary move was performed on a drawing position (used to sync new region).
        /// </summary>
        /// <param name="newRegion">New canonic region to revert to connected region.</param>
        /// <param name="info">The information about the change in the drawing structures.</param>
        /// <returns>Synced canonic region.</returns>
        private Canonic.Region SyncDBRegion(Canonic.Region newRegion, DBSyncInfo info)
        {
            // The region is connected to the surrounding drawing region, and its singletons are
            // matched before the first NewBoundary is unmarked and synced.
            Canonic.ConnectedRegion syncedRegion = newRegion.ToConnected(info.SurroundingRegion);
            SyncSingletonsInRegion(syncedRegion, info.SurroundingRegion);

            Canonic.Boundary syncedBoundary = null;
            for (int i = 0; i < syncedRegion.Boundaries.Count; i++)
            {
                Canonic.NewBoundary newBoundary;
                if ((newBoundary = syncedRegion.Boundaries[i] as Canonic.NewBoundary) != null)
                {
                    // Unmark returns a replacement that has to be stored back in the list;
                    // syncedBoundary then refers to the stored one.
                    syncedRegion.Boundaries[i] = newBoundary.Unmark();
                    syncedBoundary = syncedRegion.Boundaries[i];
                    break;
                }
            }
            SyncDBBoundary(syncedBoundary, syncedRegion, info);

            return syncedRegion;
        }

        /// <summary>
        /// Synchronizes specified boundary after a double boundary move was performed.
        /// </summary>
        private void SyncDBBoundary(Canonic.Boundary boundary, Canonic.ConnectedRegion parentRegion, DBSyncInfo info)
        {
            // Steps run in order: old indices are mapped first, then singletons, then child
            // 3-vertices and their neighbours. The walk follows the region's orientation, so the
            // vertex treated as previous in SyncDBIndex has always been visited in an earlier
            // iteration.
            SyncIndicesInBoundary(boundary, info.IndicesTransformations);
            SyncDBSingletons(boundary, info);
            if (!parentRegion.ReversedOrientation)
            {
                for (int index = 0; index < boundary.Vertices.Count; index++)
                {
                    SyncDBIndex(boundary, index, parentRegion.ReversedOrientation, info);
                }
            }
            else
            {
                for (int index = boundary.Vertices.Count - 1; index >= 0; index--)
                {
                    SyncDBIndex(boundary, index, parentRegion.ReversedOrientation, info);
                }
            }
        }

        /// <summary>
        /// Synchronizes singleton indices in the specified boundary after a double boundary move was performed.
        /// </summary>
        private void SyncDBSingletons(Canonic.Boundary boundary, DBSyncInfo info)
        {
            // The first vertex connected to a singleton gets FirstConnectedVertexIndices.Item1
            // when that pair's Item2 is null, and SecondConnectedVertexIndices.Item1 otherwise.
            // Every later one gets SecondConnectedVertexIndices.Item1.
            bool firstSingletonSynced = false;
            for (int i = 0; i < boundary.Vertices.Count; i++)
            {
                Canonic.Vertex vertex = boundary.Vertices[i];
                if (vertex.IsConnected() && vertex.ConnectedBoundary.IsSingleton())
                {
                    if (!firstSingletonSynced)
                    {
                        if (info.FirstConnectedVertexIndices.Item2 == null)
                        {
                            boundary.Vertices[i] = vertex.ToConnected(info.FirstConnectedVertexIndices.Item1);
                        }
                        else
                        {
                            boundary.Vertices[i] = vertex.ToConnected(info.SecondConnectedVertexIndices.Item1);
                        }
                        firstSingletonSynced = true;
                    }
                    else
                    {
                        boundary.Vertices[i] = vertex.ToConnected(info.SecondConnectedVertexIndices.Item1);
                    }
                }
            }
        }

        /// <summary>
        /// Synchronizes index at the specified index in the specified boundary (3-vertex to 2-vertex for ending vertices and 3-vertex to 1-vertex for inner vertices).
        /// </summary>
        private void SyncDBIndex(Canonic.Boundary boundary, int index, bool reversedOrientation, DBSyncInfo info)
        {
            // Neighbours wrap around the ring. With 4 vertices and index 0, prev is (0 - 1 + 4) %
            // 4 = 3 and next is 1. Reversed orientation swaps the two.
            Canonic.Vertex vertex = boundary.Vertices[index];
            Canonic.Vertex prevVertex;
            Canonic.Vertex nextVertex;
            if (!reversedOrientation)
            {
                prevVertex = boundary.Vertices[(index - 1 + boundary.Vertices.Count) % boundary.Vertices.Count];
                nextVertex = boundary.Vertices[(index + 1) % boundary.Vertices.Count];
            }
            else
            {
                prevVertex = boundary.Vertices[(index + 1) % boundary.Vertices.Count];
                nextVertex = boundary.Vertices[(index - 1 + boundary.Vertices.Count) % boundary.Vertices.Count];
            }

            Drawing.GameVertex firstConnectedVertex = info.FirstConnectedVertexIndices.Item1.ParentBoundary
                .GameVerticesChain[info.FirstConnectedVertexIndices.Item1.Index];
            Drawing.GameVertex secondConnectedVertex = info.SecondConnectedVertexIndices.Item1.ParentBoundary
                .GameVerticesChain[info.SecondConnectedVertexIndices.Item1.Index];

            // A child 3-vertex takes NewVertexIndices.Item1 when the vertex before it reaches the
            // first connected game vertex, and Item2 otherwise. This reads the previous vertex's
            // connected boundary, so that vertex has to be connected by now.
            if (vertex.IsChild3Vertex())
            {
                if (prevVertex.ConnectedBoundary.GameVerticesChain[prevVertex.ConnectedIndex] == firstConnectedVertex)
                {
                    boundary.Vertices[index] = vertex.ToConnected(info.NewVertexIndices.Item1);
                }
                else
                {
                    boundary.Vertices[index] = vertex.ToConnected(info.NewVertexIndices.Item2);
                }
            }
            else
            {
                // A vertex that is not a child 3-vertex is rewritten only if it reaches one of the
                // two connected game vertices and sits next to a child 3-vertex; all others keep
                // their connection.
                Drawing.GameVertex connectedVertex = vertex.ConnectedBoundary.GameVerticesChain[vertex.ConnectedIndex];
                if (connectedVertex == firstConnectedVertex)
                {
                    if (prevVertex.IsChild3Vertex() || nextVertex.IsChild3Vertex())
                    {
                        // For the first connected vertex, a child 3-vertex after it selects Item1.
                        // Otherwise the child 3-vertex lies only before it and Item2 is used,
                        // which must then hold a value.
                        if (nextVertex.IsChild3Vertex())
                        {
                            boundary.Vertices[index] = vertex.ToConnected(info.FirstConnectedVertexIndices.Item1);
                        }
                        else
                        {
                            // ReSharper disable once PossibleInvalidOperationException
                            boundary.Vertices[index] = vertex.ToConnected(info.FirstConnectedVertexIndices.Item2.Value);
                        }
                    }
                }
                else if (connectedVertex == secondConnectedVertex)
                {
                    if (prevVertex.IsChild3Vertex() || nextVertex.IsChild3Vertex())
                    {
                        // Mirror of the first case: a child 3-vertex before the second connected
                        // vertex selects Item1. Otherwise Item2 is used and must hold a value.
                        if (prevVertex.IsChild3Vertex())
                        {
                            boundary.Vertices[index] = vertex.ToConnected(info.SecondConnectedVertexIndices.Item1);
                        }
                        else
                        {
                            // ReSharper disable once PossibleInvalidOperationException
                            boundary.Vertices[index] = vertex.ToConnected(info.SecondConnectedVertexIndices.Item2.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Synchronizes position's regions and vertices after a single boundary move was performed on a drawing position.
        /// </summary>
        /// <param name="info">The information about the change in the drawing structures.</param>
        private void SyncAfterSBMove(SBSyncInfo info)
        {
            // For singleton moves the drawing major/minor labels are aligned with the canonic New
            // regions before anything uses them.
            bool isSingletonMove = info.IsSingletonMove;
            if (isSingletonMove)
            {
                (Canonic.Region majorRegion, Canonic.Region minorRegion) = GetNewSBRegions();
                // info is this method's own struct copy, so the swap is seen by the calls below
                // that receive it.
                info.SyncNewRegionsAfterSingletonMove(majorRegion, minorRegion);
            }
            bool solvedBoundaryMerge = TrySolveSBMergeBoundaryMove(info);
            if (solvedBoundaryMerge)
            {
                return;
            }
            // Unlike the double boundary path, this does not stop at the first match; every
            // NewMajorRegion and NewMinorRegion in every land is reconnected.
            foreach (Canonic.Land land in this.CanonicPosition.Lands)
            {
                for (int i = 0; i < land.Regions.Count; i++)
                {
                    Canonic.Region region = land.Regions[i];
                    if (region is Canonic.NewMajorRegion || region is Canonic.NewMinorRegion)
                    {
                        land.Regions[i] = SyncSBRegion(region, info);
                    }
                }
            }
        }

        /// <summary>
        /// Finds new canonic regions for a single boundary move.
        /// </summary>
        private (Canonic.Region majorRegion, Canonic.Region minorRegion) GetNewSBRegions()
        {
            // If several regions of a kind exist, the last one found wins; a kind that is absent
            // stays null.
            Canonic.Region newMajorRegion = null;
            Canonic.Region newMinorRegion = null;
            foreach (Canonic.Land land in this.CanonicPosition.Lands)
            {
                for (int i = 0; i < land.Regions.Count; i++)
                {
                    Canonic.Region region = land.Regions[i];
                    if (region is Canonic.NewMajorRegion)
                    {
                        newMajorRegion = region;
                    }
                    else if (region is Canonic.NewMinorRegion)
                    {
                        newMinorRegion = region;
                    }
                }
            }

            return (newMajorRegion, newMinorRegion);
        }

        /// <summary>
        /// Synchronizes the specified canonic region after a single boundary move was performed on a drawing position (used to sync new region).
        /// </summary>
        /// <param name="newRegion">New canonic region to revert to connected region.</param>
        /// <param name="info">The information about the change in the drawing structures.</param>
        /// <returns>Synced canonic region.</returns>
        private Canonic.Region SyncSBRegion(Canonic.Region newRegion, SBSyncInfo info)
        {
            // The New region's type picks which side of info supplies the drawing region,
            // transformations, new vertex and singleton.
            bool isMajor = newRegion is Canonic.NewMajorRegion;
            Drawing.Region drawingRegion = isMajor ? info.MajorRegion : info.MinorRegion;
            Canonic.Region syncedRegion = newRegion.ToConnected(drawingRegion);
            SyncSingletonsInRegion(syncedRegion, drawingRegion);

            Canonic.Boundary syncedBoundary = null;
            for (int i = 0; i < syncedRegion.Boundaries.Count; i++)
            {
                Canonic.NewBoundary newBoundary;
                if ((newBoundary = syncedRegion.Boundaries[i] as Canonic.NewBoundary) != null)
                {
                    syncedRegion.Boundaries[i] = newBoundary.Unmark();
                    syncedBoundary = syncedRegion.Boundaries[i];
                    break;
                }
            }
            if (isMajor)
            {
                // syncedBoundary is the first NewBoundary found, now unmarked, and it receives
                // that side's data.
                SyncSBBoundary(syncedBoundary, info.MajorIndicesTransformations, info.MajorNewVertex, info.MajorSingleton);
            }
            else
            {
                SyncSBBoundary(syncedBoundary, info.MinorIndicesTransformations, info.MinorNewVertex, info.MinorSingleton);
            }

            return syncedRegion;
        }

        /// <summary>
        /// Synchronizes specified boundary after a single boundary move was performed.
        /// </summary>
        private void SyncSBBoundary(Canonic.Boundary boundary, List<VertexIndexTransformation> transformations, 
            VertexIndex newVertexIndex, VertexIndex? singleton)
        {
            // Transformations run first, so the checks below see already updated indices.
            SyncIndicesInBoundary(boundary, transformations);

            for (int index = 0; index < boundary.Vertices.Count; index++)
            {
                Canonic.Vertex vertex = boundary.Vertices[index];
                // Every child 3-vertex is connected to the side's new vertex. When the side has a
                // singleton, every other vertex whose connected boundary is a singleton goes to
                // it, which needs those vertices to have a connected boundary.
                if (vertex.IsChild3Vertex())
                {
                    boundary.Vertices[index] = vertex.ToConnected(newVertexIndex);
                }
                else if (singleton.HasValue && vertex.ConnectedBoundary.IsSingleton())
                {
                    boundary.Vertices[index] = vertex.ToConnected(singleton.Value);
                }
            }
        }

        /// <summary>
        /// Synchronizes all indices inside a boundary according to specified transformations.
        /// </summary>
        private void SyncIndicesInBoundary(Canonic.Boundary boundary, List<VertexIndexTransformation> transformations)
        {
            for (int index = 0; index < boundary.Vertices.Count; index++)
            {
                Canonic.Vertex vertex = boundary.Vertices[index];
                VertexIndex oldIndex = vertex.ConnectedVertex;
                // Takes the first transformation whose OriginalIndex equals the vertex's current
                // index; vertices without one keep their connection. Each vertex is looked up
                // once, so chains are not followed: with A→B and B→C, a vertex at A ends at B.
                int transformationIndex = transformations.FindIndex(transformation => transformation.OriginalIndex.Equals(oldIndex));
                if (transformationIndex != -1)
                {
                    VertexIndexTransformation transformation = transformations[transformationIndex];
                    boundary.Vertices[index] = vertex.ToConnected(transformation.UpdatedIndex);
                }
            }
        }

        /// <summary>
        /// Syncs singletons in the specified drawing region with the corresponding canonic region.
        /// </summary>
        /// <param name="canonicRegion">The canonic region that needs syncing.</param>
        private void SyncSingletonsInRegion(Canonic.Region canonicRegion, Drawing.Region drawingRegion)
        {
            // Drawing singletons are queued in region order and handed to canonic singletons in
            // the canonic region's order. Dequeue throws InvalidOperationException if the canonic
            // side has more singletons, and extra drawing singletons are left unused.
            Queue<Drawing.Boundary> drawingSingletons = new Queue<Drawing.Boundary>();
            foreach (Drawing.Boundary boundary in drawingRegion.Boundaries)
            {
                if (boundary.IsSingleton())
                {
                    drawingSingletons.Enqueue(boundary);
                }
            }
            foreach (Canonic.Boundary boundary in canonicRegion.Boundaries)
            {
                if (boundary.IsSingleton())
                {
                    Drawing.Boundary drawingSingleton = drawingSingletons.Dequeue();
                    // Index 0 is the only position in a singleton's one-vertex chain. The canonic
                    // singleton's vertex is replaced by a fresh 0-vertex connected there.
                    boundary.Vertices[0] = Canonic.Vertex.Create_0Vertex().ToConnected(0, drawingSingleton);
                }
            }
        }

        private bool TrySolveSBMergeBoundaryMove(SBSyncInfo info)
        {
            if (!IsMergeBoundaryMove(out Canonic.Region majorRegionToPair, out Canonic.Region minorRegionToPair))
            {
                return false;
            }

            // Looks for two distinct live game vertices in the major drawing region first and
            // falls back to the minor region. One of the two searches is expected to succeed,
            // since the result's Value is read below.
            Drawing.Region correspondingRegion = info.MajorRegion;
            (VertexIndex firstIndex, VertexIndex secondIndex)? searchResult = FindAliveVertexIndices(correspondingRegion);
            if (!searchResult.HasValue)
            {
                correspondingRegion = info.MinorRegion;
                searchResult = FindAliveVertexIndices(correspondingRegion);
            }

            // Only regions that IsMergeBoundaryMove marked as holding exactly two lives are bound;
            // both use the same pair of indices.
            if (majorRegionToPair != null)
            {
                SyncMergedBoundaryMove(majorRegionToPair, 
                    correspondingRegion, 
                    searchResult.Value.firstIndex, 
                    searchResult.Value.secondIndex);
            }
            if (minorRegionToPair != null)
            {
                SyncMergedBoundaryMove(minorRegionToPair, 
                    correspondingRegion,
                    searchResult.Value.firstIndex,
                    searchResult.Value.secondIndex);
            }

            return true;
        }

        private bool TrySolveDBMergeBoundaryMove(DBSyncInfo info)
        {
            if (!IsMergeBoundaryMove(out Canonic.Region majorRegionToPair, out Canonic.Region minorRegionToPair))
            {
                return false;
            }

            (VertexIndex first, VertexIndex second)? vertexIndices = FindAliveVertexIndices(info.SurroundingRegion);

            if (majorRegionToPair != null)
            {
                SyncMergedBoundaryMove(majorRegionToPair, info.SurroundingRegion, vertexIndices.Value.first, vertexIndices.Value.second);
            }
            if (minorRegionToPair != null)
            {
                SyncMergedBoundaryMove(minorRegionToPair, info.SurroundingRegion, vertexIndices.Value.first, vertexIndices.Value.second);
            }

            return true;
        }

        /// <summary>
        /// Syncs the given canonic merged region with the drawing boundary move it corresponds to.
        /// </summary>
        private void SyncMergedBoundaryMove(Canonic.Region afterMergedRegion, Drawing.Region correspondingRegion, VertexIndex firstIndex, VertexIndex secondIndex)
        {
            bool firstAliveVertexSynced = false;

            foreach (Canonic.Land land in this.CanonicPosition.Lands)
            {
                for (int index = 0; index < land.Regions.Count; index++)
                {
                    Canonic.Region region = land.Regions[index];
                    if (region == afterMergedRegion)
                    {
                        // Dead vertices are deleted from the whole land before the region is
                        // connected, so the scan below sees live vertices in order.
                        land.DeleteDeadVertices();
                        Canonic.ConnectedRegion connectedRegion = region.ToConnected(correspondingRegion);
                        land.Regions[index] = connectedRegion;
                        Canonic.Boundary boundary = connectedRegion.Boundaries[0];

                        // The cast requires the region's first boundary to be a NewBoundary.
                        connectedRegion.Boundaries[0] = ((Canonic.NewBoundary) boundary).Unmark();

                        for (int vertexIndex = 0; vertexIndex < boundary.Vertices.Count; vertexIndex++)
                        {
                            Canonic.Vertex vertex = boundary.Vertices[vertexIndex];
                            // The first vertex with lives is connected to firstIndex and the
                            // second to secondIndex, and the method returns right away. Vertices
                            // after the second are left as they are.
                            if (vertex.GetLives() > 0)
                            {
                                if (!firstAliveVertexSynced)
                                {
                                    boundary.Vertices[vertexIndex] = vertex.ToConnected(firstIndex);
                                    firstAliveVertexSynced = true;
                                }
                                else
                                {
                                    boundary.Vertices[vertexIndex] = vertex.ToConnected(secondIndex);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans boundaries and chains in order and returns the first live game vertex together
        /// with the next live one that is a different object. Example: chain [A (2 lives), B (0),
        /// A, C (1)] gives (boundary, 0) and (boundary, 3). Returns null when there are fewer than
        /// two distinct live game vertices.
        /// </summary>
        private (VertexIndex, VertexIndex)? FindAliveVertexIndices(Drawing.Region region)
        {
            (Drawing.Vertex vertex, Drawing.Boundary boundary, int index)? firstVertex = null;
            foreach (Drawing.Boundary boundary in region.Boundaries)
            {
                for (int i = 0; i < boundary.GameVerticesChain.Count; i++)
                {
                    Drawing.GameVertex vertex = boundary.GameVerticesChain[i];
                    if (vertex.Lives > 0)
                    {
                        if (firstVertex == null)
                        {
                            firstVertex = (vertex, boundary, i);
                        }
                        else if (vertex != firstVertex.Value.vertex)
                        {
                            return (new VertexIndex(firstVertex.Value.boundary, firstVertex.Value.index),
                                new VertexIndex(boundary, i));
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks if a move was a boundary merge one where both vertices were 3-vertices.
        /// </summary>
        /// <param name="majorRegionToPair">The paired major region if the move was a boundary merge one.</param>
        /// <param name="minorRegionToPair">The paired minor region if the move was a boundary merge one.</param>
        /// <returns>True if the move was a boundary merge one.</returns>
        private bool IsMergeBoundaryMove(out Canonic.Region majorRegionToPair, out Canonic.Region minorRegionToPair)
        {
            majorRegionToPair = null;
            minorRegionToPair = null;
            Canonic.Land landAfterMoveMade = null;
            Canonic.Region majorRegion = null;
            Canonic.Region minorRegion = null;

            foreach (Canonic.Land land in this.CanonicPosition.Lands)
            {
                foreach (Canonic.Region region in land.Regions)
                {
                    if (region is Canonic.NewMajorRegion)
                    {
                        majorRegion = region;
                        // The land is taken from the major region; the lives count below looks
                        // only at that land.
                        landAfterMoveMade = land;
                    }
                    else if (region is Canonic.NewMinorRegion)
                    {
                        minorRegion = region;
                    }
                }
            }

            // Both New regions must exist. The move counts as a merge when the two regions,
            // counted together, hold at most two lives. Each region holding exactly two lives on
            // its own is returned for pairing. Example: major 2, minor 0, together 2 gives true
            // with only majorRegionToPair set. True is returned even when neither side equals 2.
            if (majorRegion != null && minorRegion != null)
            {
                (int majorRegionLives, int minorRegionLives, int bothRegionsLives) = 
                    GetMajorMinorRegionsLives(landAfterMoveMade);
                if (bothRegionsLives <= 2)
                {
                    if (majorRegionLives == 2)
                    {
                        majorRegionToPair = majorRegion;
                    }
                    if (minorRegionLives == 2)
                    {
                        minorRegionToPair = minorRegion;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Takes a land and returns lives within major and minor region and both regions when dead vertices are removed.
        /// </summary>
        private (int majorRegionLives, int minorRegionLives, int bothRegionsLives) GetMajorMinorRegionsLives(Canonic.Land land)
        {
            int majorRegionLives = 0;
            int minorRegionLives = 0;

            // A deep copy is used so that deleting dead vertices for counting leaves the real land
            // untouched.
            Canonic.Land deepCopyLand = land.CreateDeepCopy(true);
            deepCopyLand.DeleteDeadVertices();
            Canonic.Region majorRegion = null;
            Canonic.Region minorRegion = null;
            foreach (Canonic.Region region in deepCopyLand.Regions)
            {
                if (region is Canonic.NewMajorRegion)
                {
                    majorRegionLives = GetUnsyncedRegionLives(region);
                    majorRegion = region;
                }
                else if (region is Canonic.NewMinorRegion)
                {
                    minorRegionLives = GetUnsyncedRegionLives(region);
                    minorRegion = region;
                }
            }

            int bothRegionsLives = GetTwoRegionsLives(majorRegion, minorRegion);

            return (majorRegionLives, minorRegionLives, bothRegionsLives);
        }

        /// <summary>
        /// Returns lives inside the specified region that is not yet synced with the drawing representation.
        /// </summary>
        private int GetUnsyncedRegionLives(Canonic.Region region)
        {
            int lives = 0;
            // Sums GetLives over the region's vertex enumeration, so a vertex met twice is counted
            // twice.
            foreach (Canonic.Vertex vertex in region)
            {
                lives += vertex.GetLives();
            }

            return lives;
        }

        /// <summary>
        /// Returns lives inside both specified regions that are not yet synced with the drawing representation.
        /// </summary>
        private int GetTwoRegionsLives(Canonic.Region region1, Canonic.Region region2)
        {
            int lives = 0;
            // Letter vertices count as one life per distinct Name across both regions, whatever
            // GetLives says; all other vertices add their GetLives. Example: a letter vertex named
            // 1 found once in each region plus a 2-life vertex gives 1 + 2 = 3.
            HashSet<int> countedLetterNames = new HashSet<int>();
            for (int regionIndex = 0; regionIndex < 2; regionIndex++)
            {
                foreach (Canonic.Vertex vertex in regionIndex == 0 ? region1 : region2)
                {
                    if (vertex.IsLetterVertex())
                    {
                        if (!countedLetterNames.Contains(vertex.Name))
                        {
                            countedLetterNames.Add(vertex.Name);
                            lives++;
                        }
                    } else
                    {
                        lives += vertex.GetLives();
                    }
                }
            }

            return lives;
        }

    }
}
