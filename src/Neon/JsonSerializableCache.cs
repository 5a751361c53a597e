/*
 * Combines several IJsonSerializable items into one under string keys. Each operation walks the
 * registered items, handing each the data under its own key and collecting its results under that
 * key. Items must be registered before loading or merging, since only registered keys are read.
 */
using System;
using System.Collections.Generic;
using ZenteNix.Collections;

namespace ZenteNix.Neon {
    /// <summary>
    /// Serializes registered items as one dictionary keyed by their register keys, and forwards
    /// each item's Dirtied.
    /// </summary>
    public class JsonSerializableCache : IJsonSerializable {
        public event EventHandler<DirtiedEventArgs> Dirtied = (s, e) => { };

        readonly Dictionary<string, IJsonSerializable> _items = new Dictionary<string, IJsonSerializable>();

        public void Register(string key, IJsonSerializable item) {
            _items[key] = item;
            // Forwarded with the cache as sender and the item's own event args.
            item.Dirtied += (s, e) => Dirtied(this, e);
        }

        public object SerializeToJson(SerializationType type) {
            var dict = new Dictionary<string, object>();
            foreach (var kvp in _items) {
                // Items with nothing to save for this type are left out.
                var json = kvp.Value.SerializeToJson(type);
                if (json != null) {
                    dict[kvp.Key] = json;
                }
            }
            return dict;
        }

        public void DeserializeFromJson(object serialized) {
            var dict = serialized as Dictionary<string, object>;
            if (dict != null) {
                // Items missing from the data keep their current (new player) state.
                foreach (var kvp in _items) {
                    object json;
                    // An entry that is present but null is skipped too.
                    if (dict.TryGetValue(kvp.Key, out json) && json != null) {
                        kvp.Value.DeserializeFromJson(json);
                    }
                }
            }
        }

        /// <summary>
        /// Only items with remote data merge. Each gets its own key's base entry, or null when the
        /// base data or that key is missing.
        /// </summary>
        public void MergeFromJson(object remoteData, object baseData) {
            var remote = remoteData as Dictionary<string, object>;
            var baseDict = baseData as Dictionary<string, object>;
            if (remote != null) {
                foreach (var kvp in _items) {
                    object json;
                    if (remote.TryGetValue(kvp.Key, out json) && json != null) {
                        kvp.Value.MergeFromJson(json, baseDict == null ? null : baseDict.GetValue(kvp.Key, null));
                    }
                }
            }
        }

        /// <summary>
        /// As in SerializeToJson, items that return null are left out, so the result is an empty
        /// dictionary when none have state.
        /// </summary>
        public object SerializeBaseRemoteState() {
            var dict = new Dictionary<string, object>();
            foreach (var kvp in _items) {
                var json = kvp.Value.SerializeBaseRemoteState();
                if (json != null) {
                    dict[kvp.Key] = json;
                }
            }
            return dict;
        }
    }
}
