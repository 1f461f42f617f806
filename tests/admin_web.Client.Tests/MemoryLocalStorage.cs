/*
 * Stands in for the browser's local storage in tests, keeping every item in one dictionary. Typed
 * writes serialize to JSON and typed reads deserialize it, while the string methods store and
 * return the text unchanged. A value written one way can therefore be read back the other way. The
 * change events accept subscriptions but never fire, and every call completes synchronously.
 */
using System.Text.Json;
using Blazored.LocalStorage;

namespace admin_web.Client.Tests
{
    /// <summary>
    /// The browser's local storage, in memory: values are kept as the JSON text Blazored keeps.
    /// </summary>
    public class MemoryLocalStorage : ILocalStorageService
    {
        /// <summary>
        /// Maps each key to its JSON text; a second write to the same key overwrites the first.
        /// </summary>
        private readonly Dictionary<string, string> _items = new();

        /// <summary>
        /// Handlers are dropped, so code that waits for Changing or Changed never gets a call from
        /// this store.
        /// </summary>
        public event EventHandler<ChangingEventArgs> Changing { add { } remove { } }
        public event EventHandler<ChangedEventArgs> Changed { add { } remove { } }

        public ValueTask ClearAsync(CancellationToken cancellationToken = default) { _items.Clear(); return default; }

        public ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default) => new(_items.ContainsKey(key));

        /// <summary>
        /// A missing key gives null rather than an exception.
        /// </summary>
        public ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default) => new(_items.GetValueOrDefault(key));

        /// <summary>
        /// A missing key gives default(T); text stored through SetItemAsStringAsync that is not
        /// valid JSON for T makes the deserializer throw here.
        /// </summary>
        public ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default)
            => new(_items.TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json) : default);

        /// <summary>
        /// An index beyond the count gives null; Dictionary does not promise an enumeration order,
        /// so index-to-key pairs are not guaranteed stable.
        /// </summary>
        public ValueTask<string> KeyAsync(int index, CancellationToken cancellationToken = default) => new(_items.Keys.ElementAtOrDefault(index));

        /// <summary>
        /// ToList returns a copy, so later writes do not change a list already handed out.
        /// </summary>
        public ValueTask<IEnumerable<string>> KeysAsync(CancellationToken cancellationToken = default) => new(_items.Keys.ToList());

        public ValueTask<int> LengthAsync(CancellationToken cancellationToken = default) => new(_items.Count);

        public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default) { _items.Remove(key); return default; }

        public ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default)
        {
            foreach (var key in keys) _items.Remove(key);
            return default;
        }

        public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default) { _items[key] = data; return default; }

        /// <summary>
        /// Serializing the value, not storing it, means a later change to the object does not show
        /// in the stored item.
        /// </summary>
        public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default) { _items[key] = JsonSerializer.Serialize(data); return default; }
    }
}
