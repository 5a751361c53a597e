/*
 * Supplies named player values and helper functions to an ExpressionParser so formulas can refer
 * to player state. Constants are read from Player.Instance each time StandardConstants is
 * accessed. A parser built later therefore sees newer values, but the values inside any one parser
 * stay fixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using B83.ExpressionParser;

namespace ZenteNix.Neon {
    /// <summary>
    /// This class contains some custom functions and constants for use with the B83.ExpressionParser.
    /// </summary>
    public static class PlayerFunctions {
        public static IDictionary<string, double> StandardConstants {
            get {
                // Builds a new dictionary on each access and needs Player.Instance to be set.
                var player = Player.Instance;
                return new Dictionary<string, double> {
                    { "playerLevel", player.Progression.Experience.Level },
                    { "playerXp", player.Progression.Experience.TotalProgressPoints },
                    { "playerCoins", player.Wallet.Coins },
                    { "totalSpend", player.Statistics.TotalSpend / 100.0 }, // convert cents to whole dollars
                    { "streak", player.Statistics.Streak },
                    { "daysSinceSpend", (DateTime.UtcNow - Player.Instance.Statistics.LastSpendDate).TotalDays },
                    { "rtp", player.Statistics.RTP },
                    { "normalizedRtp", player.Statistics.NormalizedRTP },
                };
            }
        }
        
        public static IDictionary<string, Func<double[], double>> StandardFunctions {
            get {
                // clamp(x, lo, hi) defaults lo to 0 and hi to 1, so clamp(1.5) is 1 and clamp(-2,
                // 0, 5) is 0. The comparison functions return 1 or 0 and treat missing arguments
                // as 0. totalXpToLevel(n) is the point total at the start of level n, and
                // xpForLevel(n) is the cost of level n alone.
                return new Dictionary<string, Func<double[], double>> {
                    { "clamp",
                        p => Math.Min(
                            Math.Max(p.FirstOrDefault(),
                                     p.Length > 1 ? p.ElementAtOrDefault(1) : 0),
                            p.Length > 2 ? p.ElementAtOrDefault(2) : 1)
                    },
                    { "gt", p => p.FirstOrDefault() > p.ElementAtOrDefault(1) ? 1 : 0 },
                    { "gte", p => p.FirstOrDefault() >= p.ElementAtOrDefault(1) ? 1 : 0 },
                    { "lt", p => p.FirstOrDefault() < p.ElementAtOrDefault(1) ? 1 : 0 },
                    { "lte", p => p.FirstOrDefault() <= p.ElementAtOrDefault(1) ? 1 : 0 },
                    { "totalXpToLevel", p => Player.Instance.Progression.Experience.GetTotalPointsForLevel((int) p.FirstOrDefault()) },
                    { "xpForLevel", p => Player.Instance.Progression.Experience.GetPointsForLevel((int) p.FirstOrDefault()) }
                };
            }
        }
        
        /// <summary>
        /// Extra constants and functions are added after the standard ones, each group in its own
        /// order.
        /// </summary>
        public static ExpressionParser CreateStandardParser(IEnumerable<KeyValuePair<string, double>> extraConstants = null,
                                                            IEnumerable<KeyValuePair<string, Func<double[], double>>> extraFunctions = null) {
            var parser = new ExpressionParser();
            var constants = extraConstants != null
                ? StandardConstants.Concat(extraConstants)
                : StandardConstants;
            foreach (var pair in constants) {
                // Each constant returns the value taken when the parser was built, not a live
                // player value.
                var thisValue = pair.Value;
                parser.AddConst(pair.Key, () => thisValue);
            }
            var funcs = extraFunctions != null
                ? StandardFunctions.Concat(extraFunctions)
                : StandardFunctions;
            // Functions, unlike constants, run when a formula is evaluated, so totalXpToLevel and
            // xpForLevel read the player's current requirement table at that time.
            foreach (var pair in funcs) {
                parser.AddFunc(pair.Key, pair.Value);
            }
            return parser;
        }
    }
}
