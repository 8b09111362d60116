// Stand-in for Android.OS.Bundle (Mono.Android): a string-keyed bag of values.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool IsEmpty => values.Count == 0;
        public int Size() => values.Count;
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public ICollection<string> KeySet() => new List<string>(values.Keys);
    }
}
