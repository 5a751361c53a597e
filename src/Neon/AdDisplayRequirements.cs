/*
 * Answers, per placement, whether an ad may show, reading runtime config and player state afresh
 * on each RequirementsMet. Awake publishes the instance.
 */
using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Whether an ad placement may show, from runtime config "Ads.&lt;name&gt;.Enabled" (default off),
	/// ".MinLevel" and ".MinSpins".
	/// </summary>
	public class AdDisplayRequirements : MonoBehaviour
	{
		public class Placement
		{
			public Placement(string name)
			{
				Name = name;
			}

			public string Name { get; private set; }

			public bool RequirementsMet
			{
				get
				{
					var config = RuntimeConfiguration.Instance;
					var player = Player.Instance;
					// All three conditions must hold, and a disabled placement returns before the
					// thresholds are read. With MinLevel 5, a level-4 player gets false.
					return config.GetBoolValue(Key("Enabled"), false)
						&& player.Progression.Experience.Level >= config.GetIntValue(Key("MinLevel"), 0)
						&& player.Statistics.Spins >= config.GetIntValue(Key("MinSpins"), 0);
				}
			}

			private string Key(string setting)
			{
				return string.Format("Ads.{0}.{1}", Name, setting);
			}
		}

		public static AdDisplayRequirements Instance { get; private set; }

		public Placement GetPlacement(string name)
		{
			// Makes a new Placement on each call; nothing is cached.
			return new Placement(name);
		}

		private void Awake()
		{
			Instance = this;
		}
	}
}
