/*
 * Round-trips a played position and network packets through the JSON helpers. PlayedPosition
 * builds a position with two moves. The first test checks that a loaded copy has the same
 * canonical form and counts, and that it takes the same next move. The second test nests a
 * GameRoomInfo and a PlayersMove inside Packets and checks their contents. It also checks that a
 * $type naming a type outside the game is refused.
 */
using System.Collections.Generic;
using System.Linq;
using GameModel.Drawing;
using NetworkClasses;
using Newtonsoft.Json;
using Xunit;

namespace GameTests
{
    public class JsonTests
    {
        /// <summary>
        /// Spots are picked by index in GameVertices order; index 2 is the spot added by the first
        /// move.
        /// </summary>
        private static IEnumerable<SmallEdge> Draw(Position position, int from, int to, params (double x, double y)[] points)
        {
            var vertices = position.GameVertices.ToList();
            return GameModelTests.DrawLine(position, vertices[from], vertices[to], points);
        }

        /// <summary>
        /// Two spots at (0.85, 0.5) and (0.15, 0.5): a line between them, then a loop from the
        /// second spot around a point.
        /// </summary>
        private static Position PlayedPosition()
        {
            var position = new Position(2);
            Draw(position, 0, 1, (0.7, 0.6), (0.5, 0.65), (0.3, 0.6));
            Draw(position, 1, 1, (0.15, 0.3), (0.05, 0.2), (0.05, 0.45));
            return position;
        }

        private static string Canonic(Position position) => position.GetCanonicPosition().ToString();

        [Fact]
        public void PositionWithMovesSurvivesJsonAndTakesTheNextMove()
        {
            var original = PlayedPosition();
            var loaded = original.ToJson().FromJson<Position>();

            Assert.Equal(Canonic(original), Canonic(loaded));
            // Compares the basic characterization tuple as well as the canonical text.
            Assert.Equal(original.GetBasicCharacterization(), loaded.GetBasicCharacterization());

            // A line from the first spot to the new middle spot, above the first line.
            foreach (var position in new[] { original, loaded })
                Draw(position, 0, 2, (0.75, 0.75), (0.55, 0.8));
            Assert.Equal(Canonic(original), Canonic(loaded));
        }

        [Fact]
        public void PacketsCarryRoomInfoAndMove()
        {
            var position = PlayedPosition();
            // The room info is serialized into the packet's Message string, and then the whole
            // packet is serialized again.
            var room = new Packet(Packet.ID.CreateRoom, new GameRoomInfo("room", position).ToJson())
                .ToJson().FromJson<Packet>();
            var roomInfo = room.Message.FromJson<GameRoomInfo>();

            Assert.Equal(Packet.ID.CreateRoom, room.PacketID);
            Assert.Equal("room", roomInfo.Name);
            Assert.Equal(Canonic(position), Canonic(roomInfo.StartingPosition));

            var smallEdges = Draw(position, 0, 2, (0.75, 0.75), (0.55, 0.8)).ToList();
            var move = new PlayersMove { DrawnEdgeSmallEdges = smallEdges, EdgeType = Edge.EdgeType.SecondPlayerEdge };
            var received = new Packet(Packet.ID.PlayersMove, move.ToJson()).ToJson().FromJson<Packet>()
                .Message.FromJson<PlayersMove>();

            Assert.Equal(Edge.EdgeType.SecondPlayerEdge, received.EdgeType);
            // Coordinates are compared because the deserialized vertices are new objects.
            Assert.Equal(smallEdges.Select(e => (e.First.Point.X, e.First.Point.Y, e.Second.Point.X, e.Second.Point.Y)),
                received.DrawnEdgeSmallEdges.Select(e => (e.First.Point.X, e.First.Point.Y, e.Second.Point.X, e.Second.Point.Y)));

            // A message may name only the game's own types.
            Assert.Throws<JsonSerializationException>(() => "{\"$type\":\"System.Object, System.Private.CoreLib\"}".FromJson<object>());
        }
    }
}
