using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameModel.Canonic
{
    /// <summary>
    /// List of the vertices of a cyclic boundary, which can be read and turned from any starting
    /// index. Enumeration goes by index, so elements may be replaced while it runs.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class RotatableList<T> : IEnumerable<T>
    {
        private List<T> items;

        public int Count { get { return items.Count; } }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public RotatableList()
        {
            items = new List<T>();
        }

        public RotatableList(IEnumerable<T> elements)
        {
            items = new List<T>(elements);
        }

        public void Add(T element)
        {
            items.Add(element);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public int RemoveAll(System.Predicate<T> match)
        {
            return items.RemoveAll(match);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// The elements from index k on, followed by those before it; the list stays as it is.
        /// </summary>
        public IEnumerable<T> GetRotation(int k)
        {
            for (int j = 0; j < items.Count; j++)
            {
                yield return items[(k + j) % items.Count];
            }
        }

        /// <summary>
        /// Turns the list so that the element at index k comes first.
        /// </summary>
        public void Rotate(int k)
        {
            items = new List<T>(GetRotation(k));
        }

        public void Reverse()
        {
            items.Reverse();
        }

        public RotatableList<T> CreateShallowCopy()
        {
            return new RotatableList<T>(items);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < items.Count; i++)
            {
                yield return items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
