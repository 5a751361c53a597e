/*
 * Holds the player's coin balance in a MemoryProtectedInt and reports each change twice: through
 * CoinsChanged, with the new balance and a source label, and through Dirtied, tagged Local.
 * Initialize grants the starting coins only when no balance exists yet. A returning player's saved
 * data must therefore be loaded with DeserializeFromJson before Initialize runs. Only Local
 * serialization writes anything, and the remote merge methods do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// The player's coin balance. Saved locally only.
    /// </summary>
    public class Wallet : MonoBehaviour, IJsonSerializable {
        public class CoinsChangedEventArgs : EventArgs {
            public CoinsChangedEventArgs(int newCoins, string source) {
                NewCoins = newCoins;
                Source = source;
            }

            public int NewCoins { get; private set; }
            public string Source { get; private set; }
        }

        public event EventHandler<CoinsChangedEventArgs> CoinsChanged = (s, e) => { };

        public event EventHandler<DirtiedEventArgs> Dirtied = (s, e) => { };

        [SerializeField]
        int _startingCoins = 1000;
        [SerializeField]
        string _startingCoinsConfigKey = "Wallet.StartingCoins";

        readonly MemoryProtectedInt _coins = new MemoryProtectedInt();
        // False for a new player until Initialize grants the starting coins; a new player's
        // empty wallet is not saved, so a run that ends before Initialize still starts anew.
        bool _hasBalance;

        public int Coins { get { return _coins.Value; } }

        public void Initialize() {
            if (!_hasBalance) {
                // The configured value wins. With no entry for "Wallet.StartingCoins", a new
                // player starts with the 1000 set in the field.
                ModifyCoins(RuntimeConfiguration.Instance.GetIntValue(_startingCoinsConfigKey, _startingCoins), "Start");
            }
        }

        /// <summary>
        /// Sets the absolute balance. Doing so also marks the wallet as having a balance worth
        /// saving.
        /// </summary>
        public void ModifyCoins(int newBalance, string source) {
            _coins.Value = newBalance;
            _hasBalance = true;
            CoinsChanged(this, new CoinsChangedEventArgs(newBalance, source));
            Dirtied(this, new DirtiedEventArgs(SerializationType.Local));
        }

        public void ModifyDeltaCoins(int delta, string source) {
            // For example, 1000 coins with a delta of -50 store 950 and report NewCoins 950.
            ModifyCoins(Coins + delta, source);
        }

        #region IJsonSerializable
        public object SerializeToJson(SerializationType type) {
            if (type != SerializationType.Local || !_hasBalance) {
                return null;
            }
            return new Dictionary<string, object> { { "coins", _coins.Serialize() } };
        }

        public void DeserializeFromJson(object serialized) {
            var dict = serialized as Dictionary<string, object>;
            object coins;
            // Without a "coins" entry, _hasBalance stays false, so Initialize treats the player as
            // new.
            if (dict != null && dict.TryGetValue("coins", out coins)) {
                _coins.Deserialize(coins);
                _hasBalance = true;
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
