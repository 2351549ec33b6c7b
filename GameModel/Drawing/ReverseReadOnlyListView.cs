using System.Collections;
using System.Collections.Generic;

namespace GameModel.Drawing
{
    /// <summary>
    /// Live view of a list read backwards; changes to the list show through it.
    /// </summary>
    public class ReverseReadOnlyListView<T> : IReadOnlyList<T>
    {
        private readonly IReadOnlyList<T> list;

        public ReverseReadOnlyListView(IReadOnlyList<T> list)
        {
            this.list = list;
        }

        public T this[int index] => list[list.Count - 1 - index];

        public int Count => list.Count;

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                yield return list[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
