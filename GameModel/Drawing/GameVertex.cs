/*
 * Adds lives and a focus flag to a drawn vertex: a single vertex starts with 3 lives and a middle
 * vertex with 1, and copies keep both values.
 */
using Newtonsoft.Json;
using System;

namespace GameModel.Drawing
{
    [JsonObject(MemberSerialization.Fields)]
    public class GameVertex : Vertex, IDeepCopyable<GameVertex>
    {
        public enum VertexType
        {
            SingleVertex, MiddleVertex
        }

        public const int SingletonVertexInitialLives = 3;
        public const int MiddleVertexInitialLives = 1;

        /// <summary>
        /// Not serialized, so a deserialized vertex starts unfocused.
        /// </summary>
        [JsonIgnore]
        public bool Focused;

        public int Lives { get; internal set; }

        public GameVertex(RelativePoint point, VertexType type) : base(point)
        {
            switch (type)
            {
                case VertexType.SingleVertex:
                    Lives = SingletonVertexInitialLives;
                    break;
                case VertexType.MiddleVertex:
                    Lives = MiddleVertexInitialLives;
                    break;
                default:
                    throw new NotImplementedException("Unknown VertexType.");
            }
        }

        private GameVertex(RelativePoint point, int lives, bool focused) : base(point)
        {
            Lives = lives;
            Focused = focused;
        }

        /// <summary>
        /// Routes the base CreateDeepCopy through the private constructor, so a copy stays a
        /// GameVertex with the same lives and focus.
        /// </summary>
        protected override Vertex Copy()
        {
            return CreateDeepCopy();
        }

        public new GameVertex CreateDeepCopy()
        {
            return new GameVertex(Point, Lives, Focused);
        }
    }
}
