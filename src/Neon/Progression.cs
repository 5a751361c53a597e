/*
 * Tracks two LevelableStat values, experience and vip, and pays out level rewards whenever either
 * one advances. Awake forwards each stat's Dirtied as this component's own and routes each stat's
 * ProgressChanged to GiveLevelRewards. Initialize then lets each stat process its runtime
 * configuration. Saving, loading, merging and the base remote state all hand each stat its own
 * entry and leave the choice of serialization type to the stat.
 */
using System;
using System.Collections.Generic;
using ZenteNix.Collections;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// The player's levels: Experience and Vip, saved (and synced) under "experience" and "vip".
    /// </summary>
    public class Progression : MonoBehaviour, IJsonSerializable {
        public event EventHandler<DirtiedEventArgs> Dirtied = (s, e) => { };

        [SerializeField]
        LevelableStat _experience = new LevelableStat();
        [SerializeField]
        LevelableStat _vip = new LevelableStat();

        public LevelableStat Experience { get { return _experience; } }
        public LevelableStat Vip { get { return _vip; } }

        public void Initialize() {
            _experience.ProcessRuntimeConfiguration();
            _vip.ProcessRuntimeConfiguration();
        }

        void Awake() {
            _experience.Dirtied += OnStatDirtied;
            _vip.Dirtied += OnStatDirtied;
            // The lambdas tie each handler to its own stat, because the event arguments alone do
            // not say which stat changed.
            _experience.ProgressChanged += (s, e) => GiveLevelRewards(_experience, e);
            _vip.ProgressChanged += (s, e) => GiveLevelRewards(_vip, e);
        }

        // Each level reached gives its rewards; a merge (immediate) brings levels rewarded elsewhere.
        void GiveLevelRewards(LevelableStat stat, LevelableStat.ProgressChangedEventArgs e) {
            // Every level passed is rewarded, not just the last one. For example, OldLevel 2 and
            // NewLevel 4 give the rewards of levels 3 and 4. An immediate change fails the loop
            // condition at once and gives nothing.
            for (int level = e.OldLevel + 1; level <= e.NewLevel && !e.Immediate; level++) {
                // A level with no reward list is treated as a level with no rewards.
                foreach (var reward in stat.GetRewardsForLevel(level) ?? new Reward[0]) {
                    // Coins go through the Wallet on the same GameObject. Reward types other than
                    // coins, xp and vip are skipped.
                    if (reward.Type == "coins") GetComponent<Wallet>().ModifyDeltaCoins(reward.Amount, "LevelUp");
                    else if (reward.Type == "xp") _experience.TotalProgressPoints += reward.Amount;
                    else if (reward.Type == "vip") _vip.TotalProgressPoints += reward.Amount;
                }
            }
        }

        void OnStatDirtied(object sender, DirtiedEventArgs e) {
            Dirtied(this, e);
        }

        #region IJsonSerializable
        public object SerializeToJson(SerializationType type) {
            return new Dictionary<string, object> {
                { "experience", _experience.SerializeToJson(type) },
                { "vip", _vip.SerializeToJson(type) },
            };
        }

        public void DeserializeFromJson(object serialized) {
            var dict = serialized as Dictionary<string, object>;
            if (dict != null) {
                _experience.DeserializeFromJson(dict.GetValue("experience", null));
                _vip.DeserializeFromJson(dict.GetValue("vip", null));
            }
        }

        public void MergeFromJson(object remoteData, object baseData) {
            var remote = remoteData as Dictionary<string, object>;
            var baseDict = baseData as Dictionary<string, object>;
            // A missing remote dictionary changes nothing. A missing base is allowed, and each
            // stat then gets a null base.
            if (remote != null) {
                Merge(_experience, "experience", remote, baseDict);
                Merge(_vip, "vip", remote, baseDict);
            }
        }

        public object SerializeBaseRemoteState() {
            return new Dictionary<string, object> {
                { "experience", _experience.SerializeBaseRemoteState() },
                { "vip", _vip.SerializeBaseRemoteState() },
            };
        }
        #endregion IJsonSerializable

        static void Merge(LevelableStat stat, string key, Dictionary<string, object> remote, Dictionary<string, object> baseDict) {
            // A stat whose key is absent from the remote data is left unmerged.
            var json = remote.GetValue(key, null);
            if (json != null) {
                stat.MergeFromJson(json, baseDict == null ? null : baseDict.GetValue(key, null));
            }
        }
    }
}
