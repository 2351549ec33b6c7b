/*
 * Stores points, vertices and edges of the unit square so that everything near a point can be
 * found without scanning all of them. Insert walks down from the root and places each item in the
 * deepest existing node whose bounds hold it whole. A leaf splits into four quarters once it holds
 * more than eight items, and then pushes down whatever fits in a quarter. GetNearbyItems turns the
 * point and distance into a square and has Collect visit only the nodes that square meets.
 */
using System.Collections.Generic;
using GameModel.Drawing;

namespace GameModel
{
    /// <summary>
    /// Quad tree over the unit square [0,1]², border included. Points are kept in leaves; items
    /// that do not fit in one child (segments) stay in the inner node that holds them whole.
    /// </summary>
    class QuadTree<T> where T : IQTInsertable
    {
        /// <summary>
        /// A leaf splits only after it holds more than eight items, for example on the ninth
        /// insert.
        /// </summary>
        private const int nodeCapacity = 8;
        /// <summary>
        /// Caps the splitting, so many items at one point cannot split the tree without end; a node
        /// at depth 10 just keeps growing.
        /// </summary>
        private const int maximumDepth = 10;

        private Node root = new Node(new Rectangle(new RelativePoint(0, 0), new RelativePoint(1, 1)), 0);

        public void Insert(T item)
        {
            root.Insert(item);
        }

        public void Clear()
        {
            // Replaces the whole tree with an empty root over the same bounds.
            root = new Node(root.Bounds, 0);
        }

        /// <summary>
        /// Yields once each item that meets the square of half side <paramref name="distance"/>
        /// around <paramref name="point"/>.
        /// </summary>
        public IEnumerable<T> GetNearbyItems(RelativePoint point, RelativeValue distance)
        {
            // For example, the point (0.5, 0.5) with distance 0.1 gives the square from (0.4, 0.4)
            // to (0.6, 0.6).
            Rectangle area = new Rectangle(new RelativePoint(point.X - distance.Value, point.Y - distance.Value),
                new RelativePoint(point.X + distance.Value, point.Y + distance.Value));
            List<T> result = new List<T>();
            root.Collect(area, result);
            // The items are gathered in full before returning, so inserts made later do not show
            // in this result.
            return result;
        }

        private class Node
        {
            public Rectangle Bounds { get; }

            private readonly int depth;
            private readonly List<T> items = new List<T>();
            private Node[]? children;

            public Node(Rectangle bounds, int depth)
            {
                Bounds = bounds;
                this.depth = depth;
            }

            public void Insert(T item)
            {
                if (children != null)
                {
                    // An item that no child holds whole, such as an edge crossing a middle line,
                    // stays in this inner node.
                    Node? child = FindChildHolding(item);
                    if (child != null)
                    {
                        child.Insert(item);
                        return;
                    }
                }

                items.Add(item);
                // Items kept in an inner node never trigger a second split, because children is
                // then already set.
                if (children == null && items.Count > nodeCapacity && depth < maximumDepth)
                {
                    Split();
                }
            }

            public void Collect(Rectangle area, List<T> result)
            {
                // Left is the lower corner and Right the upper one; the comparisons are strict, so
                // a square that only touches the bounds still counts as meeting them.
                if (area.Right.X < Bounds.Left.X || area.Left.X > Bounds.Right.X ||
                    area.Right.Y < Bounds.Left.Y || area.Left.Y > Bounds.Right.Y)
                {
                    // Only the root holds items lying off the board, so it is always searched.
                    if (depth > 0) return;
                }

                foreach (T item in items)
                {
                    // The items in this node are tested one by one, because an inner node can hold
                    // edges that reach well outside the area.
                    if (item.IsIntersectingRectangle(area))
                    {
                        result.Add(item);
                    }
                }

                if (children != null)
                {
                    foreach (Node child in children)
                    {
                        child.Collect(area, result);
                    }
                }
            }

            /// <summary>
            /// Called only once children is set. If more than one child holds the item, the first
            /// in array order is taken.
            /// </summary>
            private Node? FindChildHolding(T item)
            {
                foreach (Node child in children)
                {
                    if (item.IsInsideRectangle(child.Bounds))
                    {
                        return child;
                    }
                }

                return null;
            }

            private void Split()
            {
                RelativePoint min = Bounds.Left;
                RelativePoint max = Bounds.Right;
                // The four children are the lower-left, lower-right, upper-left and upper-right
                // quarters, all meeting at the middle point.
                RelativePoint middle = RelativePoint.GetMiddlePoint(min, max);
                children = new[]
                {
                    new Node(new Rectangle(min, middle), depth + 1),
                    new Node(new Rectangle(new RelativePoint(middle.X, min.Y), new RelativePoint(max.X, middle.Y)), depth + 1),
                    new Node(new Rectangle(new RelativePoint(min.X, middle.Y), new RelativePoint(middle.X, max.Y)), depth + 1),
                    new Node(new Rectangle(middle, max), depth + 1)
                };

                // The items are copied before items is cleared, because those that fit no quarter
                // are added back to it during the loop.
                List<T> oldItems = new List<T>(items);
                items.Clear();
                foreach (T item in oldItems)
                {
                    Node? child = FindChildHolding(item);
                    if (child != null)
                    {
                        // If every item lands in one quarter, that child can split in turn, one
                        // level deeper.
                        child.Insert(item);
                    }
                    else
                    {
                        items.Add(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A drawing vertex stored in a quad tree.
    /// </summary>
    class QTVertex : IQTInsertable
    {
        public Vertex Vertex { get; }

        public bool ItemsInInnerNodes { get { return false; } }

        public QTVertex(Vertex vertex)
        {
            Vertex = vertex;
        }

        public bool IsInsideRectangle(Rectangle rect)
        {
            return rect.ContainsPoint(Vertex.Point);
        }

        public bool IsIntersectingRectangle(Rectangle rect)
        {
            // For a point, lying inside and meeting are the same test.
            return rect.ContainsPoint(Vertex.Point);
        }
    }

    /// <summary>
    /// A point stored in a quad tree.
    /// </summary>
    class QTPoint : IQTInsertable
    {
        public RelativePoint Point { get; }

        public bool ItemsInInnerNodes { get { return false; } }

        public QTPoint(RelativePoint point)
        {
            Point = point;
        }

        public bool IsInsideRectangle(Rectangle rect)
        {
            return rect.ContainsPoint(Point);
        }

        public bool IsIntersectingRectangle(Rectangle rect)
        {
            return rect.ContainsPoint(Point);
        }
    }

    /// <summary>
    /// A small edge stored in a quad tree; it is found wherever the segment runs.
    /// </summary>
    class QTEdge : IQTInsertable
    {
        public SmallEdge Edge { get; }

        public bool ItemsInInnerNodes { get { return true; } }

        public QTEdge(SmallEdge edge)
        {
            Edge = edge;
        }

        public bool IsInsideRectangle(Rectangle rect)
        {
            return rect.ContainsPoint(Edge.First.Point) && rect.ContainsPoint(Edge.Second.Point);
        }

        public bool IsIntersectingRectangle(Rectangle rect)
        {
            // An edge with an end in the rectangle meets it; otherwise it meets it only by
            // crossing one of the four sides tested below.
            if (rect.ContainsPoint(Edge.First.Point) || rect.ContainsPoint(Edge.Second.Point))
            {
                return true;
            }

            LineSegment segment = Edge;
            // leftTop and rightBottom are the two remaining corners, so the four segments below
            // are the rectangle's sides.
            RelativePoint leftTop = new RelativePoint(rect.Left.X, rect.Right.Y);
            RelativePoint rightBottom = new RelativePoint(rect.Right.X, rect.Left.Y);
            return segment.Intersects(new LineSegment(rect.Left, leftTop)) ||
                segment.Intersects(new LineSegment(rect.Left, rightBottom)) ||
                segment.Intersects(new LineSegment(leftTop, rect.Right)) ||
                segment.Intersects(new LineSegment(rightBottom, rect.Right));
        }
    }
}
