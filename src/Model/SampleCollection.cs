using System;
using System.Collections;
using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel
{
    /// <summary>
    /// The samples of a data set. They are added through a builder from Open, and join the
    /// collection when that builder is disposed.
    /// </summary>
    public class SampleCollection : IEnumerable<SampleBuilder>
    {
        private readonly List<SampleBuilder> _samples = new List<SampleBuilder>();

        public int Count => _samples.Count;

        public Builder Open() => new Builder(this);

        public IEnumerator<SampleBuilder> GetEnumerator() => _samples.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public sealed class Builder : IDisposable
        {
            private readonly SampleCollection _collection;
            private readonly List<SampleBuilder> _pending = new List<SampleBuilder>();

            internal Builder(SampleCollection collection)
            {
                _collection = collection;
            }

            public void Add(SampleBuilder sample) => _pending.Add(sample);

            public void Dispose()
            {
                _collection._samples.AddRange(_pending);
                _pending.Clear();
            }
        }
    }
}
