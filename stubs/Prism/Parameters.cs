// Stand-in for Prism's navigation and dialog parameters (Prism is not served by any registry here):
// an ordered key/value list with the lookups this module calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Common
{
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// The value stored under the key, or null when there is none.
        /// </summary>
        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key) => (T)this[key];

        /// <summary>
        /// True only when the key holds a value of type T; a value of another type, even one that
        /// converts (a float asked for as a double), gives false and default(T).
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            if (this[key] is T typed)
            {
                value = typed;
                return true;
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
