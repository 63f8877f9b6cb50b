using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Ag.FarmModel
{
    /// <summary>
    /// Holds model items; enumerating it skips the deleted ones, WithDeleted gives them all.
    /// </summary>
    public class BaseObjectCollection<T> : IEnumerable<T> where T : BaseObject
    {
        private readonly List<T> _items = new List<T>();

        /// <summary>
        /// Every item, deleted ones included.
        /// </summary>
        public int TotalCount => _items.Count;

        public void Add(T item) => _items.Add(item);

        public IEnumerable<T> WithDeleted(bool withDeleted = true) => withDeleted ? _items : this;

        public IEnumerator<T> GetEnumerator() => _items.Where(o => !o.IsDeleted).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
