using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Ag.FarmModel.Extensions
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Adds what create makes; false, and nothing added, when it throws.
        /// </summary>
        public static bool TryAdd<T>(this ICollection<T> collection, Func<T> create)
        {
            try
            {
                collection.Add(create());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The use of the same product when there is one, else use, added; null adds nothing.
        /// </summary>
        public static ProductUse GetOrAdd(this ICollection<ProductUse> uses, ProductUse use)
        {
            if (use == null)
                return null;
            var existing = uses.FirstOrDefault(o => o.Product == use.Product);
            if (existing != null)
                return existing;
            uses.Add(use);
            return use;
        }

        /// <summary>
        /// The next Guid in the order of its text.
        /// </summary>
        public static Guid Increment(this Guid guid)
        {
            var bytes = guid.ToByteArray(true);
            for (var i = bytes.Length - 1; i >= 0 && ++bytes[i] == 0; i--)
            {
            }
            return new Guid(bytes, true);
        }
    }
}
