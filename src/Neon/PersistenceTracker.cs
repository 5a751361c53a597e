using System;
using System.Collections.Generic;
using System.IO;
using ZenteNix.Collections;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// Loads the player and the GenericDataStore from the encrypted save file before startup runs,
    /// saves them when either is dirtied (on the next Update, at once for Flush, and on pause or
    /// quit), and syncs the player's Remote data through CloudStorageProvider when one is set.
    /// </summary>
    public class PersistenceTracker : MonoBehaviour {
        [SerializeField]
        string _fileName = "player.sav";
        [SerializeField]
        string _encryptionKey = "save";

        ICloudStorageProvider _cloudStorageProvider;
        // The player's SerializeBaseRemoteState from the last sync, kept in the save file.
        object _baseRemoteState;
        bool _loaded, _dirty, _remoteDirty, _syncing;

        /// <summary>
        /// Setting a provider first reads the cloud save and merges it into the player; Remote
        /// changes are then sent to it. Null stops all syncing.
        /// </summary>
        public ICloudStorageProvider CloudStorageProvider {
            get { return _cloudStorageProvider; }
            set {
                _cloudStorageProvider = value;
                if (value != null) {
                    Pull(value);
                }
            }
        }

        string FilePath { get { return Path.Combine(Application.persistentDataPath, _fileName); } }

        void Awake() {
            // Loads as soon as the player and the store are awake; otherwise in Start, which is
            // still before StartupManager runs its first item.
            if (Player.Instance != null && GenericDataStore.Instance != null) {
                Load();
            }
        }

        void Start() {
            if (!_loaded) {
                Load();
            }
        }

        void Update() {
            Flush();
        }

        void OnApplicationPause(bool paused) {
            if (paused) {
                Flush();
            }
        }

        void OnApplicationQuit() {
            Flush();
        }

        void Load() {
            _loaded = true;
            try {
                var save = EncryptedFileManager.Load(FilePath, _encryptionKey) as Dictionary<string, object>;
                if (save != null) {
                    Player.Instance.DeserializeFromJson(save.GetValue("player", null));
                    GenericDataStore.Instance.DeserializeFromJson(save.GetValue("data", null));
                    _baseRemoteState = save.GetValue("remote-base", null);
                }
            } catch (Exception e) {
                // An unreadable save starts a new player.
                Debug.LogException(e);
            }
            Player.Instance.Dirtied += OnDirtied;
            GenericDataStore.Instance.Dirtied += OnDirtied;
            // Writes the file at once, so a new player's identity is kept.
            Save();
        }

        void OnDirtied(object sender, DirtiedEventArgs e) {
            _dirty = true;
            _remoteDirty |= e.SerializationType == SerializationType.Remote;
            if (e.Flush) {
                Flush();
            }
        }

        void Flush() {
            if (!_loaded) {
                return;
            }
            if (_dirty) {
                _dirty = false;
                Save();
            }
            if (_remoteDirty && _cloudStorageProvider != null && !_syncing) {
                Push(_cloudStorageProvider);
            }
        }

        void Save() {
            Directory.CreateDirectory(Application.persistentDataPath);
            EncryptedFileManager.Save(new Dictionary<string, object> {
                { "player", Player.Instance.SerializeToJson(SerializationType.Local) },
                { "data", GenericDataStore.Instance.SerializeToJson(SerializationType.Local) },
                { "remote-base", _baseRemoteState },
            }, FilePath, _encryptionKey);
        }

        void Pull(ICloudStorageProvider provider) {
            // No push until the cloud save is merged; results for a replaced provider are dropped.
            _syncing = true;
            provider.GetData((success, data) => {
                if (provider != _cloudStorageProvider) {
                    return;
                }
                _syncing = false;
                if (success) {
                    Merge(data);
                }
            });
        }

        void Merge(object data) {
            if (data != null) {
                Player.Instance.MergeFromJson(data, _baseRemoteState);
            }
            _baseRemoteState = Player.Instance.SerializeBaseRemoteState();
            // Saves the merged player and sends it back.
            _dirty = _remoteDirty = true;
        }

        void Push(ICloudStorageProvider provider) {
            // One write at a time; changes made meanwhile go in the next one. A refused write
            // (e.g. writes not yet allowed) is retried only after the next Remote change; a
            // conflict (stale write token) brings the cloud save, which is merged and sent again.
            _remoteDirty = false;
            _syncing = true;
            provider.SetData(Player.Instance.SerializeToJson(SerializationType.Remote), (success, data) => {
                if (provider != _cloudStorageProvider) {
                    return;
                }
                _syncing = false;
                if (success) {
                    _baseRemoteState = Player.Instance.SerializeBaseRemoteState();
                } else if (data != null) {
                    Merge(data);
                }
            });
        }
    }
}
