/*
 * Tracks a level and a running total of progress points, both held in MemoryProtectedInt storage.
 * The level is derived from the total using a per-level requirement table whose last entry repeats
 * for all higher levels. Setting the total walks the level down or up until the leftover points
 * fit inside one level, then raises ProgressChanged and Dirtied. Saves store the level plus the
 * fraction of the current level completed, not the raw total. The total is therefore rebuilt from
 * the current table on load, on merge and after ProcessRuntimeConfiguration swaps in new
 * requirements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenteNix.Collections;
using ZenteNix.JsonUtil;
using UnityEngine;

namespace ZenteNix.Neon {
    [Serializable]
    public class LevelableStat : IJsonSerializable {
        public class ProgressChangedEventArgs : EventArgs {
            public ProgressChangedEventArgs(int oldLevel, int newLevel, double oldProgress, double newProgress, bool immediate) {
                OldLevel = oldLevel;
                NewLevel = newLevel;
                OldProgress = oldProgress;
                NewProgress = newProgress;
                Immediate = immediate;
            }

            public int OldLevel { get; private set; }
            public int NewLevel { get; private set; }
            public double OldProgress { get; private set; }
            public double NewProgress { get; private set; }
            public bool Immediate { get; private set; }
        }
        
        /// <summary>
        /// Both events start with an empty handler so they can be raised without a null check.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged =
            (sender, args) => { };

        public event EventHandler<DirtiedEventArgs> Dirtied = (sender, args) => { };
        
        [Serializable]
        public class RewardSet {
            [SerializeField]
            Reward[] _rewards = new Reward[0];

            public IList<Reward> Rewards { get { return _rewards; } }

            /// <summary>
            /// A null or malformed list is logged and yields null, so entries in _levelRewards may
            /// be null.
            /// </summary>
            public static RewardSet FromJson(object json) {
                try {
                    return new RewardSet { _rewards = (json as IList<object>).Select(Reward.FromJson).ToArray() };
                } catch (Exception e) {
                    Debug.LogException(e);
                    return null;
                }
            }
        }
        
        readonly MemoryProtectedInt _level = new MemoryProtectedInt();
        readonly MemoryProtectedInt _totalProgressPoints = new MemoryProtectedInt();

        [SerializeField]
        string _levelRequirementsServerKey;
        /// <summary>
        /// Entry i is the number of points needed to finish level i; levels past the end use the
        /// last entry.
        /// </summary>
        [SerializeField]
        int[] _levelRequirements;
        [SerializeField]
        string _levelRewardsServerKey;
        [SerializeField]
        RewardSet[] _levelRewards;

        public int Level {
            get { return _level.Value; }
            // Only the level changes and the total stays, so the current-level progress is
            // recomputed against the new level.
            set {
                if (_level.Value != value) {
                    _level.Value = value;

                    Dirtied(this, new DirtiedEventArgs(SerializationType.Remote));
                }
            }
        }

        public int TotalProgressPoints {
            get { return _totalProgressPoints.Value; }
            set { SetTotalProgressPoints(value); }
        }

        public double CurrentLevelProgress {
            get { return (double) CurrentLevelProgressPoints / GetPointsForLevel(Level); }
        }

        /// <summary>
        /// Example: requirements [100, 200, 300] and a total of 350 at level 2 give 350 - 100 - 200
        /// = 50 points into level 2, so CurrentLevelProgress is 50 / 300.
        /// </summary>
        public int CurrentLevelProgressPoints {
            get {
                int ret = _totalProgressPoints.Value;
                for (int level = Level, i = 0; i < level; ++i) {
                    ret -= GetPointsForLevel(i);
                }
                return ret;
            }
        }

        public void SetTotalProgressPoints(int value, bool immediate = false) {
            if (TotalProgressPoints != value) {
                // Read before the total changes so the event reports the fraction as it was at the
                // old level.
                double oldProgress = CurrentLevelProgress;
                _totalProgressPoints.Value = value;

                var oldLevel = _level.Value;
                // Walks down while the total no longer reaches the current level, then up while
                // the leftover covers a full level. With [100, 200, 300], level 0 and a new total
                // of 350: 350 ≥ 100 moves to level 1, 250 ≥ 200 moves to level 2, and 50 < 300
                // stops there.
                while (CurrentLevelProgressPoints < 0) {
                    _level.Value--;
                }

                while (CurrentLevelProgressPoints >= GetPointsForLevel(Level)) {
                    _level.Value++;
                }

                // Raised once after both walks, so a jump from level 0 to 2 arrives as one event.
                ProgressChanged(this, new ProgressChangedEventArgs(oldLevel, _level.Value,
                                                                   oldProgress, CurrentLevelProgress,
                                                                   immediate));
                Dirtied(this, new DirtiedEventArgs(SerializationType.Remote));
            }
        }

        public int GetPointsForLevel(int level) {
            // Without a table every level costs 100 points, and an error is logged on each call.
            if (_levelRequirements == null || _levelRequirements.Length == 0) {
                Debug.LogError("Level requirements not set!");
                return 100;
            }
            
            return _levelRequirements[Math.Min(level, _levelRequirements.Length - 1)];
        }

        public int GetTotalPointsForLevel(int level, double progress = 0) {
            // Sums the full requirements below the level and adds the truncated share of the
            // level's own requirement: with [100, 200, 300], level 2 and progress 0.5 give 300 +
            // 150 = 450.
            return Enumerable.Range(0, level).Sum(x => GetPointsForLevel(x)) + (int)(GetPointsForLevel(level) * progress);
        }
        
        public IList<Reward> GetRewardsForLevel(int level) {
            if (_levelRewards == null || _levelRewards.Length == 0) {
                return null;
            }

            // Levels beyond the table reuse the last reward set; a null set from a failed parse
            // yields null.
            var levelData = _levelRewards[Math.Min(_levelRewards.Length - 1, level)];
            return levelData?.Rewards;
        }

        #region IJsonSerializable
        public object SerializeToJson(SerializationType type) {
            // The fraction rather than the point total is stored, so a later requirement change
            // keeps the player at the same relative position in the level.
            return new Dictionary<string, object> {
                { "level", _level.Serialize() },
                { "progress", CurrentLevelProgress },
            };
        }

        public void DeserializeFromJson(object serialized) {
            var dict = serialized as Dictionary<string, object>;
            if (dict != null) {
                object level;
                if (dict.TryGetValue("level", out level)) {
                    _level.Deserialize(level);
                }
                
                // The value may arrive as a long when the JSON number had no fraction, such as 0,
                // so both boxed types are unboxed explicitly.
                var storedProgress = dict.GetValue("progress", (double) 0);
                double progress;
                if (storedProgress is long) {
                    progress = (long) storedProgress;
                } else {
                    progress = (double) storedProgress;
                }
                // A missing level key keeps the current level; the total is rebuilt from whichever
                // level is now set.
                _totalProgressPoints.Value = GetTotalPointsForLevel(Level, progress);
            }
        }

        public void MergeFromJson(object remoteData, object baseData) {
            var dict = remoteData as Dictionary<string, object>;
            
            var remoteLevelRaw = dict.GetValue("level", null);
            if (remoteLevelRaw != null) {
                var remoteLevelData = new MemoryProtectedInt();
                remoteLevelData.Deserialize(remoteLevelRaw);
                // Remote progress is turned into a point total under the local table so it can be
                // compared with the local total.
                var remoteProgressPoints = GetTotalPointsForLevel(remoteLevelData.Value, dict.ContainsKey("progress") ? dict["progress"].CastDouble() : 0);
                // The remote state is taken only when it is ahead: a higher level, or the same
                // level with more points. Otherwise local data stays unchanged.
                if (remoteLevelData.Value > _level.Value ||
                    (remoteLevelData.Value == _level.Value && remoteProgressPoints > TotalProgressPoints)) {
                    var oldLevel = _level.Value;
                    // Old progress is read before the level and the points change.
                    var oldLevelProgress = CurrentLevelProgress;
                    _level.Value = remoteLevelData.Value;
                    _totalProgressPoints.Value = remoteProgressPoints;
                    
                    // Immediate is always true for changes that come from a merge.
                    ProgressChanged(this, new ProgressChangedEventArgs(oldLevel, _level.Value, 
                                                                       oldLevelProgress, CurrentLevelProgress, 
                                                                       true));
                    Dirtied(this, new DirtiedEventArgs(SerializationType.Remote));
                }
            }
        }

        public object SerializeBaseRemoteState() {
            return null;
        }
        #endregion IJsonSerializable

        public void ProcessRuntimeConfiguration() {
            // Captured before the table is replaced, so the player keeps the same level and
            // fraction while the total is rebuilt under the new requirements.
            var currentLevelProgress = CurrentLevelProgress;
            
            // A missing, non-list or unparsable entry returns null and keeps the existing table.
            _levelRequirements = GetRuntimeIntArray(_levelRequirementsServerKey) ?? _levelRequirements;
            
            var config = RuntimeConfiguration.Instance.GetJson(_levelRewardsServerKey, null);
            // Rewards are replaced only when the configuration holds a list.
            if (config != null && config is IList<object>) {
                _levelRewards = ((IList<object>)config).Select(RewardSet.FromJson).ToArray();
            }
            
            _totalProgressPoints.Value = GetTotalPointsForLevel(Level, currentLevelProgress);
        }
        
        private int[] GetRuntimeIntArray(string key) {
            var list = RuntimeConfiguration.Instance.GetJson(key, null) as IList;
            if (list != null) {
                try {
                    var array = new int[list.Count];
                    for (int i = 0; i < array.Length; ++i) {
                        // Each element must be a boxed long; any other element type throws, is
                        // logged, and turns the whole result into null.
                        array[i] = (int) (long) list[i];
                    }
                    return array;
                } catch (Exception e) {
                    Debug.LogException(e);
                    return null;
                }
            } else {
                return null;
            }
        }
    }
}
