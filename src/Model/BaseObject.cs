using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Brimeto.Ag.FarmModel
{
    /// <summary>
    /// Common part of every model item: a key given at construction, an optional Guid, and a list
    /// of extra properties that readers keep for writers.
    /// </summary>
    public abstract class BaseObject
    {
        #region Constructors

        protected BaseObject(string key)
        {
            Key = key;
        }

        #endregion Constructors

        #region Public Properties

        public string Key { get; }
        public System.Guid? Guid { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? UpdatedUTC { get; set; }
        public List<KeyValuePair<string, object>> Properties { get; set; } = new List<KeyValuePair<string, object>>();

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Guid when set, else Key parsed as a Guid, else a Guid made from an MD5 hash of Key, so
        /// the same object gets the same id on every export.
        /// </summary>
        public System.Guid GetUuid()
        {
            if (Guid.HasValue)
                return Guid.Value;
            if (System.Guid.TryParse(Key, out var parsed))
                return parsed;
            return new System.Guid(MD5.HashData(Encoding.UTF8.GetBytes(Key ?? string.Empty)));
        }

        #endregion Public Methods
    }
}
