/*
 * Measures frame rate over a span. StartTracking resets the count and start time, and Update
 * counts frames while tracking. StopTracking turns them into a Result that can later be sent as an
 * event.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Counts frames between StartTracking and StopTracking; the result's Submit sends the average
	/// frames per second as an event.
	/// </summary>
	public class FpsTracker : MonoBehaviour
	{
		[SerializeField]
		private string _eventName = "Fps";

		private bool _tracking;
		private int _frames;
		private float _startTime;

		public void StartTracking()
		{
			_tracking = true;
			_frames = 0;
			_startTime = Time.time;
		}

		public Result StopTracking()
		{
			var seconds = _tracking ? Time.time - _startTime : 0f;
			_tracking = false;
			// 120 frames over 2 seconds gives 60. Stopping without starting, or with no time
			// passed, gives 0 instead of dividing by zero.
			return new Result(_eventName, seconds > 0f ? _frames / seconds : 0.0);
		}

		private void Update()
		{
			if (_tracking)
			{
				_frames++;
			}
		}

		public class Result
		{
			private readonly string _eventName;

			public Result(string eventName, double averageFps)
			{
				_eventName = eventName;
				AverageFps = averageFps;
			}

			public double AverageFps { get; private set; }

			public void Submit()
			{
				EventTracker.Instance.SendEvent(_eventName, new Dictionary<string, object> { { "Average", AverageFps } });
			}
		}
	}
}
