using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// Loose key/value data saved with the player by the PersistenceTracker. Values must be
    /// JSON-friendly; after a reload whole numbers come back as long and lists as List&lt;object&gt;.
    /// </summary>
    public class GenericDataStore : MonoBehaviour, IJsonSerializable {
        public event EventHandler<DirtiedEventArgs> Dirtied = (s, e) => { };

        public static GenericDataStore Instance { get; private set; }

        Dictionary<string, object> _data = new Dictionary<string, object>();

        /// <summary>default(T) when the key is absent or its value is not a T.</summary>
        public T GetData<T>(string key) {
            return GetData(key, default(T));
        }

        public T GetData<T>(string key, T defaultValue) {
            object value;
            return _data.TryGetValue(key, out value) && value is T ? (T) value : defaultValue;
        }

        public void SetData(string key, object value, SerializationType type) {
            _data[key] = value;
            Dirtied(this, new DirtiedEventArgs(type));
        }

        void Awake() {
            if (Instance == null) {
                Instance = this;
            }
        }

        #region IJsonSerializable
        // The store is saved locally only; nothing of it goes to the cloud save.
        public object SerializeToJson(SerializationType type) {
            return type == SerializationType.Local ? new Dictionary<string, object>(_data) : null;
        }

        public void DeserializeFromJson(object serialized) {
            var dict = serialized as Dictionary<string, object>;
            if (dict != null) {
                _data = new Dictionary<string, object>(dict);
            }
        }

        public void MergeFromJson(object remoteData, object baseData) {
        }

        public object SerializeBaseRemoteState() {
            return null;
        }
        #endregion IJsonSerializable
    }
}
