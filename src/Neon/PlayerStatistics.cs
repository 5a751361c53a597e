/*
 * Keeps the player's running play totals (spins, streak, bets and winnings) and their real-money
 * spend, and raises Dirtied, tagged Local, after every change so the owner can save it. Other code
 * writes the play totals through the setters. Spend grows only from IapManager's PurchaseComplete
 * event, which Initialize subscribes to, so purchases completed before Initialize are not counted.
 * SerializeToJson writes data only for the Local type, and the remote merge methods do nothing.
 */
using System;
using System.Collections.Generic;
using ZenteNix.Collections;
using ZenteNix.IAP;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// Play and spend totals: the machine records each spin, purchases are recorded here. Saved
    /// locally only.
    /// </summary>
    public class PlayerStatistics : MonoBehaviour, IJsonSerializable {
        /// <summary>
        /// Starts with an empty handler so Dirty can raise the event without a null check.
        /// </summary>
        public event EventHandler<DirtiedEventArgs> Dirtied = (s, e) => { };

        int _spins;
        int _streak;
        long _totalBets;
        long _totalWinnings;
        double _normalizedWinnings;
        int _totalSpend;
        DateTime _lastSpendDate = DateTime.MinValue;

        public int Spins { get { return _spins; } set { _spins = value; Dirty(); } }
        /// <summary>Positive: wins in a row; negative: losses in a row.</summary>
        public int Streak { get { return _streak; } set { _streak = value; Dirty(); } }
        public long TotalBets { get { return _totalBets; } set { _totalBets = value; Dirty(); } }
        public long TotalWinnings { get { return _totalWinnings; } set { _totalWinnings = value; Dirty(); } }
        /// <summary>Sum of each spin's winnings in bets.</summary>
        public double NormalizedWinnings { get { return _normalizedWinnings; } set { _normalizedWinnings = value; Dirty(); } }
        /// <summary>US cents.</summary>
        public int TotalSpend { get { return _totalSpend; } }
        /// <summary>DateTime.MinValue when the player never bought anything.</summary>
        public DateTime LastSpendDate { get { return _lastSpendDate; } }

        /// <summary>
        /// Winnings over bets as a plain ratio, and 0 before any bet. For example, 900 won from
        /// 1000 bet gives 0.9. The long total is cast to double first so the division is not
        /// integer division.
        /// </summary>
        public double RTP { get { return _totalBets == 0 ? 0 : (double) _totalWinnings / _totalBets; } }
        /// <summary>Average winnings per spin, in bets.</summary>
        public double NormalizedRTP { get { return _spins == 0 ? 0 : _normalizedWinnings / _spins; } }

        public void Initialize() {
            // Each call adds another subscription. IapManager.Instance must already exist when
            // this runs.
            IapManager.Instance.PurchaseComplete += OnPurchaseComplete;
        }

        void OnPurchaseComplete(object sender, PurchaseCompleteEventArgs e) {
            if (e.Succeeded) {
                // The price comes from IapManager's own sku record, not from the event. The
                // event's sku is mapped to its product and that product back to its sku record.
                _totalSpend += IapManager.Instance.GetSkuByProduct(IapManager.Instance.GetProductBySku(e.PurchasedProduct.Sku)).UsdCents;
                _lastSpendDate = DateTime.UtcNow;
                Dirty();
            }
        }

        void Dirty() {
            Dirtied(this, new DirtiedEventArgs(SerializationType.Local));
        }

        #region IJsonSerializable
        public object SerializeToJson(SerializationType type) {
            if (type != SerializationType.Local) {
                return null;
            }
            // The date is stored as its tick count, so DateTime.MinValue, meaning no purchase yet,
            // is written as 0.
            return new Dictionary<string, object> {
                { "spins", _spins },
                { "streak", _streak },
                { "total-bets", _totalBets },
                { "total-winnings", _totalWinnings },
                { "normalized-winnings", _normalizedWinnings },
                { "total-spend", _totalSpend },
                { "last-spend-date", _lastSpendDate.Ticks },
            };
        }

        public void DeserializeFromJson(object serialized) {
            var dict = serialized as Dictionary<string, object>;
            // Input that is not a dictionary leaves the current values as they are. Values go
            // straight into the fields, so loading raises no Dirtied.
            if (dict != null) {
                // Convert accepts whichever boxed number the parsed JSON holds, such as a long or
                // a double. A missing key reads as 0.
                _spins = Convert.ToInt32(dict.GetValue("spins", 0));
                _streak = Convert.ToInt32(dict.GetValue("streak", 0));
                _totalBets = Convert.ToInt64(dict.GetValue("total-bets", 0));
                _totalWinnings = Convert.ToInt64(dict.GetValue("total-winnings", 0));
                _normalizedWinnings = Convert.ToDouble(dict.GetValue("normalized-winnings", 0));
                _totalSpend = Convert.ToInt32(dict.GetValue("total-spend", 0));
                // A missing date gives 0 ticks, which is DateTime.MinValue again, the never-bought
                // value. The value is marked Utc to match the UtcNow stored on purchase.
                _lastSpendDate = new DateTime(Convert.ToInt64(dict.GetValue("last-spend-date", 0)), DateTimeKind.Utc);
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
