using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

namespace ZenteNix.Neon
{
	/// <summary>
	/// The rate-us prompt. It is due (ShouldShow) when enabled, the player has not agreed to rate
	/// yet, has spun enough and was not asked within the last days; the thresholds come from the
	/// runtime configuration, or the serialized defaults. The machine leads into it with a reward
	/// win while RewardAvailable. The prompt is a dialog with a positive button (opens the review
	/// page, never asks again) and a negative one.
	/// </summary>
	public class RatingFlow : MonoBehaviour
	{
		[SerializeField]
		private GameObject _dialogPrefab;

		[SerializeField]
		private string _positiveButtonName = "PositiveButton";

		[SerializeField]
		private string _negativeButtonName = "NegativeButton";

		[SerializeField]
		private ReviewPageOpener _reviewPageOpener;

		[SerializeField]
		private string _enabledConfigKey = "RatingFlow.Enabled";

		[SerializeField]
		private bool _defaultEnabled = true;

		[SerializeField]
		private string _minSpinsConfigKey = "RatingFlow.MinSpins";

		[SerializeField]
		private int _defaultMinSpins = 50;

		[SerializeField]
		private string _daysBetweenPromptsConfigKey = "RatingFlow.DaysBetweenPrompts";

		[SerializeField]
		private double _defaultDaysBetweenPrompts = 3.0;

		[SerializeField]
		private string _ratedStorageKey = "ratingflow-rated";

		[SerializeField]
		private string _lastShownStorageKey = "ratingflow-last-shown";

		public static RatingFlow Instance { get; private set; }

		/// <summary>
		/// True while the reward win that leads into the prompt has not been given.
		/// </summary>
		public bool RewardAvailable { get; set; }

		public bool ShouldShow
		{
			get
			{
				var config = RuntimeConfiguration.Instance;
				var store = GenericDataStore.Instance;
				var lastShown = new DateTime(store.GetData(_lastShownStorageKey, 0L), DateTimeKind.Utc);
				return config.GetBoolValue(_enabledConfigKey, _defaultEnabled)
					&& !store.GetData(_ratedStorageKey, false)
					&& Player.Instance.Statistics.Spins >= config.GetIntValue(_minSpinsConfigKey, _defaultMinSpins)
					&& (DateTime.UtcNow - lastShown).TotalDays >= config.GetDoubleValue(_daysBetweenPromptsConfigKey, _defaultDaysBetweenPrompts);
			}
		}

		private void Awake()
		{
			Instance = this;
			RewardAvailable = true;
		}

		public void Show(string source)
		{
			GenericDataStore.Instance.SetData(_lastShownStorageKey, DateTime.UtcNow.Ticks, SerializationType.Local);
			EventTracker.Instance.SendEvent("RatingFlowShown", new Dictionary<string, object> { { "Source", source } });

			var dialog = DialogSpawner.Spawn(_dialogPrefab);
			var buttons = dialog.GetComponentsInChildren<Button>(true);
			buttons.First(x => x.name == _positiveButtonName).onClick.AddListener(() => Answer(dialog, source, true));
			buttons.First(x => x.name == _negativeButtonName).onClick.AddListener(() => Answer(dialog, source, false));
		}

		private void Answer(GameObject dialog, string source, bool positive)
		{
			EventTracker.Instance.SendEvent("RatingFlowAnswered", new Dictionary<string, object>
			{
				{ "Source", source },
				{ "Positive", positive },
			});

			if (positive)
			{
				GenericDataStore.Instance.SetData(_ratedStorageKey, true, SerializationType.Local);
				_reviewPageOpener.Open();
			}
			else
			{
				// The next prompt is led into by a reward win again.
				RewardAvailable = true;
			}

			Destroy(dialog);
		}
	}
}
