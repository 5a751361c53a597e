/*
 * Holds the player's user id and first-run time for the local save. Each starts fresh for a new
 * player and is replaced by DeserializeFromJson when a save loads. Remote sync writes and merges
 * nothing.
 */
using System;
using System.Collections.Generic;
using ZenteNix.Collections;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// Who the player is. A new player gets a new id and first-run time; a loaded save replaces
    /// them. Saved locally only.
    /// </summary>
    public class Identity : MonoBehaviour, IJsonSerializable {
        public event EventHandler<DirtiedEventArgs> Dirtied = (s, e) => { };

        public string UserId { get; private set; } = Guid.NewGuid().ToString();
        public DateTime FirstRunTime { get; private set; } = DateTime.UtcNow;
        /// <summary>
        /// Read from the device each time and never saved.
        /// </summary>
        public string DeviceId { get { return SystemInfo.deviceUniqueIdentifier; } }

        #region IJsonSerializable
        public object SerializeToJson(SerializationType type) {
            // Other serialization types get null, which JsonSerializableCache leaves out.
            if (type != SerializationType.Local) {
                return null;
            }
            return new Dictionary<string, object> {
                { "user-id", UserId },
                { "first-run-time", FirstRunTime.Ticks },
            };
        }

        public void DeserializeFromJson(object serialized) {
            var dict = serialized as Dictionary<string, object>;
            if (dict != null) {
                UserId = (string) dict.GetValue("user-id", UserId);
                // Missing keys keep the current values. Ticks go through Convert.ToInt64, so any
                // numeric type from the JSON works, and the time is marked UTC.
                FirstRunTime = new DateTime(Convert.ToInt64(dict.GetValue("first-run-time", FirstRunTime.Ticks)), DateTimeKind.Utc);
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
