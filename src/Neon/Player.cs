/*
 * Gathers the player's wallet, identity, progression, statistics and jackpot schedule components
 * and registers each under a fixed key in a shared cache. All save, load and merge calls are
 * forwarded to that cache. Awake must run before Initialize, because it fills the component
 * properties and sets the static instance that other code reads. Dirtied from the cache surfaces
 * as Dirtied on the player.
 */
using System;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// RequireComponent makes Unity add these siblings, so each GetComponent call in Awake finds
    /// one.
    /// </summary>
    [RequireComponent(typeof(JackpotSchedule))]
    [RequireComponent(typeof(Identity))]
    [RequireComponent(typeof(Progression))]
    [RequireComponent(typeof(PlayerStatistics))]
    [RequireComponent(typeof(Wallet))]
    public class Player : MonoBehaviour, IJsonSerializable, IStartupInitializable {
		public event EventHandler InitializeComplete = (s, e) => { };
		
		public event EventHandler<DirtiedEventArgs> Dirtied = (s, e) => { };
		
        JsonSerializableCache _cache = new JsonSerializableCache();
        
        public static Player Instance { get; private set; }
        
        public Wallet Wallet { get; private set; }
        public Identity Identity { get; private set; }
        public Progression Progression { get; private set; }
        public PlayerStatistics Statistics { get; private set; }
        public JackpotSchedule JackpotSchedule { get; private set; }
        
        #region IJsonSerializable
        public object SerializeToJson(SerializationType type) {
            return _cache.SerializeToJson(type);
        }

        public void DeserializeFromJson(object serialized) {
            _cache.DeserializeFromJson(serialized);
        }

        public void MergeFromJson(object remoteData, object baseData) {
            _cache.MergeFromJson(remoteData, baseData);
        }

        public object SerializeBaseRemoteState() {
            return _cache.SerializeBaseRemoteState();
        }

        #endregion IJsonSerializable

        /// <summary>
        /// Identity is not initialized here; the other four run in this order before
        /// InitializeComplete fires.
        /// </summary>
        public void Initialize() {
            Progression.Initialize();
            Wallet.Initialize();
            Statistics.Initialize();
            JackpotSchedule.Initialize();

            InitializeComplete(this, EventArgs.Empty);
        }

        void Awake() {
            // Only the first Player becomes the instance; later ones still set up their own
            // components but are not reachable through Instance.
            if (Instance == null) {
                Instance = this;
            }

            _cache.Dirtied += OnDirtied;
            
            Wallet = GetComponent<Wallet>();
            _cache.Register("wallet", Wallet);
            Identity = GetComponent<Identity>();
            _cache.Register("identity", Identity);
            Progression = GetComponent<Progression>();
            _cache.Register("progression", Progression);
            Statistics = GetComponent<PlayerStatistics>();
            _cache.Register("statistics", Statistics);
            JackpotSchedule = GetComponent<JackpotSchedule>();
            _cache.Register("jackpot-schedule", JackpotSchedule);
        }
        
        /// <summary>
        /// Re-raises the event with the player as sender and the same arguments.
        /// </summary>
        void OnDirtied(object sender, DirtiedEventArgs e) {
            Dirtied(this, e);
        }
    }
}
