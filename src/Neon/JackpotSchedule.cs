/*
 * Keeps a per-level list of forced jackpot wins and counts how many have been used at each level.
 * Fixed appointments come from the inspector or runtime configuration, and ScheduleJackpot appends
 * player-specific ones. After each successful purchase, payer appointments are added at levels
 * offset from the player's current level. For a given level, PeekJackpot and RedeemJackpot filter
 * fixed then scheduled appointments down to that level and index the result by the redeemed count,
 * so appointments are handed out in that order. Only the scheduled list and the counts are
 * serialized, and Initialize must run before purchases can add appointments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteNix.Collections;
using ZenteNix.IAP;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// This class models the sequence of forced wins that a player will receive.
    /// </summary>
    [Serializable]
    public class JackpotAppointment {
        /// <summary>
        /// For fixed appointments this is the absolute player level; for payer appointments it is
        /// added to the player's level at purchase time, so 2 at level 10 schedules level 12.
        /// </summary>
        public int Level;
        public int MinWin = 5;
        public int MaxWin = 10;
        
        /// <summary>
        /// Uses the same keys that FromJson reads, so an appointment written here can be read back.
        /// </summary>
        public object AsJson {
            get { return new Dictionary<string, object> { { "level", Level }, { "min-win", MinWin }, { "max-win", MaxWin } }; }
        }
        
        public static JackpotAppointment FromJson(object json) {
            try {
                // Numbers must arrive boxed as long; a value of another type or a missing key is
                // rethrown as an ArgumentException wrapping the original error.
                var dict = (Dictionary<string, object>) json;
                return new JackpotAppointment {
                    Level = (int) (long) dict["level"],
                    MinWin = (int) (long) dict["min-win"],
                    MaxWin = (int) (long) dict["max-win"],
                };
            } catch (InvalidCastException e) {
                throw new ArgumentException("Invalid JackpotAppointment JSON", e);
            } catch (KeyNotFoundException e) {
                throw new ArgumentException("Invalid JackpotAppointment JSON", e);
            }
        }
    }
    
    public class JackpotSchedule : MonoBehaviour, IJsonSerializable {
        public event EventHandler<DirtiedEventArgs> Dirtied;
        
        [SerializeField]
        JackpotAppointment[] _fixedAppointments;
        [SerializeField]
        JackpotAppointment[] _payerAppointments;
        [SerializeField]
        int _defaultMaxJackpotPerLevel = 3;
        [SerializeField]
        string _maxJackpotPerLevelConfigKey = "Jackpots.MaxPerLevel";
        [SerializeField]
        List<JackpotAppointment> _scheduledAppts = new List<JackpotAppointment>();
        [SerializeField]
        Dictionary<int, int> _jackpotCounts = new Dictionary<int, int>();
        
        public void Initialize() {
            // If the configured list fails to parse, the exception is logged and the inspector
            // array stays in place.
            var runtimeConfigJson = RuntimeConfiguration.Instance.GetJson("Jackpots.FixedAppointments", null);
            if (runtimeConfigJson != null && runtimeConfigJson is IList<object>) {
                try {
                    _fixedAppointments = ((IList<object>) runtimeConfigJson).Select(JackpotAppointment.FromJson).ToArray();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
                    
            // OrderBy is stable, so appointments sharing a level keep their configured order,
            // which is the order they are redeemed in.
            _fixedAppointments = _fixedAppointments.OrderBy(x => x.Level).ToArray();
            
            runtimeConfigJson = RuntimeConfiguration.Instance.GetJson("Jackpots.PayerAppointments", null);
            if (runtimeConfigJson != null && runtimeConfigJson is IList<object>) {
                try {
                    _payerAppointments = ((IList<object>) runtimeConfigJson).Select(JackpotAppointment.FromJson).ToArray();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
                    
            _payerAppointments = _payerAppointments.OrderBy(x => x.Level).ToArray();
            
            IapManager.Instance.PurchaseComplete += OnPurchaseComplete;
        }

        void OnPurchaseComplete(object sender, PurchaseCompleteEventArgs e) {
            if (e.Succeeded) {
                var playerLevel = Player.Instance.Progression.Experience.Level;
                // Each payer appointment goes through ScheduleJackpot, so the per-level cap can
                // drop some of them.
                foreach (var appt in _payerAppointments) {
                    ScheduleJackpot(playerLevel + appt.Level, appt.MinWin, appt.MaxWin);
                }
            }
        }
        
        /// <summary>
        /// Gets the total number of jackpot wins that a player has remaining for the specified level.
        /// </summary>
        /// <returns>The number of jackpot wins scheduled at the given level.</returns>
        public int GetJackpotsRemaining(int level = -1) {
            int playerLevel = level;
            // Any negative level, including the default -1, means the player's current level.
            if (playerLevel < 0) {
                playerLevel = Player.Instance.Progression.Experience.Level;
            }
            
            // Fixed and scheduled appointments both count. Example: two fixed and one scheduled
            // appointment at level 5 with a count of 1 give 3 - 1 = 2.
            var appts = _fixedAppointments.Concat(_scheduledAppts).Where(x => x.Level == playerLevel).ToArray();
            return appts.Length - _jackpotCounts.GetValue(playerLevel, 0);
        }
        
        /// <summary>
        /// Adds a player-specific jackpot appointment to the schedule.
        /// </summary>
        public void ScheduleJackpot(int level, int minWin, int maxWin) {
            // The cap comes from runtime configuration, or the serialized default of 3, and is
            // checked against unredeemed fixed and scheduled appointments together. With two
            // unredeemed fixed appointments and a cap of 3, the first call adds one and a second
            // call adds nothing, without any notice.
            if (GetJackpotsRemaining(level) < RuntimeConfiguration.Instance.GetIntValue(_maxJackpotPerLevelConfigKey, _defaultMaxJackpotPerLevel)) {
                var appt = new JackpotAppointment() {
                    Level = level,
                    MinWin = minWin,
                    MaxWin = maxWin,
                };
                
                _scheduledAppts.Add(appt);
            }
        }
        
        /// <summary>
        /// The jackpot that RedeemJackpot would return next, without consuming it.
        /// </summary>
        public JackpotAppointment PeekJackpot(int level = -1) {
            int playerLevel = level < 0 ? Player.Instance.Progression.Experience.Level : level;
            var redeemed = _jackpotCounts.GetValue(playerLevel, 0);
            var appts = _fixedAppointments.Concat(_scheduledAppts).Where(x => x.Level == playerLevel).ToArray();
            // Uses the same filtering and indexing as RedeemJackpot, so both return the same
            // appointment for the same state.
            return appts.Length > redeemed ? appts[redeemed] : null;
        }
        
        /// <summary>
        /// Consumes a jackpot appointment and returns the jackpot to award. 
        /// </summary>
        public JackpotAppointment RedeemJackpot(int level = -1) {
            int playerLevel = level;
            if (playerLevel < 0) {
                playerLevel = Player.Instance.Progression.Experience.Level;
            }
            
            var redeemed = _jackpotCounts.GetValue(playerLevel, 0);
            // The count is raised before the lookup, even when no appointment is left, so the old
            // value is the index used below.
            _jackpotCounts[playerLevel] = redeemed + 1;
            
            Dirtied(this, new DirtiedEventArgs(SerializationType.Remote));

            var appts = _fixedAppointments.Concat(_scheduledAppts).Where(x => x.Level == playerLevel).ToArray();
            if (appts != null && appts.Length > redeemed) {
                return appts[redeemed];
            }
            
            return null;
        }

        void Awake() {
            
        }
        
        #region IJsonSerializable
        public object SerializeToJson(SerializationType type) {
            // Fixed appointments are not written; they come back from the inspector and
            // configuration.
            return new Dictionary<string, object> {
                { "scheduled-appts", _scheduledAppts.Select(x => x.AsJson).ToArray() },
                { "jackpot-counts", _jackpotCounts },
            };
        }

        public void DeserializeFromJson(object serialized) {
            var dict = serialized as Dictionary<string, object>;
            if (dict != null) {
                // A missing or non-list entry leaves an empty scheduled list, while an entry that
                // fails FromJson throws ArgumentException out of this method.
                var scheduled = dict.GetValue("scheduled-appts", new object[] {}) as IList<object>;
                if (scheduled == null) {
                    _scheduledAppts = new List<JackpotAppointment>();
                } else {
                    _scheduledAppts = scheduled.Select(JackpotAppointment.FromJson).ToList();
                }
                
                // Keys arrive as strings after a JSON round trip and are turned back into level
                // numbers with Convert.ToInt32.
                var counts = dict["jackpot-counts"] as Dictionary<string, object> ??
                            new Dictionary<string, object>();
                _jackpotCounts = new Dictionary<int, int>(counts.Count);
                foreach (var kvp in counts) {
                    _jackpotCounts[Convert.ToInt32(kvp.Key)] = Convert.ToInt32(kvp.Value);
                }
            }
        }

        public void MergeFromJson(object remoteData, object baseData) {
            var remoteDict = remoteData as Dictionary<string, object>;
            var baseDict = baseData as Dictionary<string, object>;
            if (remoteDict != null) {
                // Only the redeemed counts are merged; the scheduled list keeps its local
                // contents.
                var counts = remoteDict["jackpot-counts"] as Dictionary<string, object>;
                // If the base data has more entries in "jackpot-counts" then that's preferred
                if (baseDict != null) {
                    var baseCounts = baseDict["jackpot-counts"] as Dictionary<string, object>;
                    // Whichever dictionary has more levels replaces the other entirely, with no
                    // per-level comparison; remote {5:1} against base {5:2} keeps the remote 1.
                    if (baseCounts.Count > counts.Count) {
                        counts = baseCounts;
                    }
                }
                
                _jackpotCounts = new Dictionary<int, int>(counts.Count);
                foreach (var kvp in counts) {
                    _jackpotCounts[Convert.ToInt32(kvp.Key)] = Convert.ToInt32(kvp.Value);
                }
            }
        }

        public object SerializeBaseRemoteState() {
            return null;
        }
        #endregion IJsonSerializable
    }
}
