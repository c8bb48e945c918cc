using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Utils.Collections {
    /// <summary>
    /// Keys stay sorted by the SortedDictionary, so Keys and Values enumerate in key order.
    /// </summary>
    public class MultiMap<K, V> {
        SortedDictionary<K, List<V>> _dictionary = new SortedDictionary<K, List<V>>();

        public MultiMap() {

        }

        /// <summary>
        /// Adds a value to the multimap.
        /// </summary>
        /// <param name="key">The key to associate with the value.</param>
        /// <param name="value">The value to add to the key's value list.</param>
        public void Add(K key, V value) {
            List<V> InnerList;

            // Duplicate values under one key are kept; the list grows in insertion order.
            if (_dictionary.TryGetValue(key, out InnerList)) {
                InnerList.Add(value);
            } else {
                InnerList = new List<V>();
                InnerList.Add(value);
                _dictionary[key] = InnerList;
            }
        }

        /// <summary>
        /// Gets all the keys in the multimap.
        /// </summary>
        public IEnumerable<K> Keys {
            get {
                return _dictionary.Keys;
            }
        }

        /// <summary>
        /// Gets the List of values associated with the specified key.  If the key does not exist in 
        /// this instance, a blank list will be created for it.
        /// </summary>
        /// <param name="key">The key to retrieve the list of associated values for.</param>
        /// <returns>A List of values associated with the specified key.</returns>
        public List<V> this[K key] {
            // Reading an unknown key inserts an empty list, so lookups alone can add keys; Keys
            // may then list keys with no values.
            get {
                List<V> InnerList;

                if (!_dictionary.TryGetValue(key, out InnerList)) {
                    //Create the list if it doesn't exist.
                    InnerList = new List<V>();
                    // The returned list is the stored one, so callers adding to it change the map
                    // directly.
                    _dictionary[key] = InnerList;
                }

                return InnerList;
            }
        }

        /// <summary>
        /// Gets all the Value lists as one concatenated list.
        /// </summary>
        public IEnumerable<V> Values {
            // Lazy iterator; changing the map while enumerating throws from the underlying
            // collections.
            get {
                foreach (KeyValuePair<K, List<V>> KeyValue in _dictionary)
                    foreach (V Value in KeyValue.Value)
                        yield return Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this multimap has no values.
        /// </summary>
        /// <returns>true if there are no value lists with values in them, false otherwise.</returns>
        public bool IsEmpty {
            // Checks each list because the indexer can leave keys with empty lists, so Count alone
            // is not enough.
            get {
                if (_dictionary.Count == 0)
                    return true;

                foreach (KeyValuePair<K, List<V>> Item in _dictionary)
                    if (Item.Value.Count > 0)
                        return false;

                return true;
            }
        }
    }
}
