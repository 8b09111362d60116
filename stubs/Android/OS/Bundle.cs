// Stand-in for Android.OS.Bundle (Mono.Android): a string-keyed bag of values.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool IsEmpty => values.Count == 0;
        public void PutString(string key, string value) => values[key] = value;
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        /// <summary>
        /// Gives a copy; Android's keySet is a live view.
        /// </summary>
        public ICollection<string> KeySet() => new List<string>(values.Keys);
    }
}
