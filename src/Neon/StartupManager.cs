/*
 * Runs app startup. After a splash wait, it initializes the scene manager and then each configured
 * item that implements IStartupInitializable, one at a time. Each item starts only after the
 * previous one raises InitializeComplete. It ends by sending load events and finalizing the scene
 * manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace ZenteNix.Neon
{
	public class StartupManager : MonoBehaviour
	{
		[SerializeField]
		private SceneManager _sceneManager;

		[SerializeField]
		private MonoBehaviour[] _startupItems;

		[SerializeField]
		private float _splashTime;

		private Queue<IStartupInitializable> _startupQueue;

		private DateTime _startTime;

		private string _startupFinishedEvent = "Lobby";

		private IEnumerator Start()
		{
			_startTime = DateTime.UtcNow;

			yield return new WaitForSeconds(_splashTime);

			_startupQueue = new Queue<IStartupInitializable>();
			// The scene manager always goes first, and configured items that do not implement the
			// interface are skipped without notice.
			_startupQueue.Enqueue(_sceneManager);

			foreach (var item in _startupItems)
			{
				var asInitializable = item as IStartupInitializable;

				if (asInitializable != null)
				{
					_startupQueue.Enqueue(asInitializable);
				}
			}

			// A null sender only starts the chain; every later call comes from an item that has
			// finished.
			OnItemInitialized(null, EventArgs.Empty);
		}

		private void OnItemInitialized(object sender, EventArgs e)
		{
			var startupInitializable = sender as IStartupInitializable;

			if (startupInitializable != null)
			{
				startupInitializable.InitializeComplete -= OnItemInitialized;
			}

			if (_startupQueue.Any())
			{
				var nextItem = _startupQueue.Dequeue();
				// Subscribing before Initialize also catches items that complete synchronously.
				// Unsubscribing on completion stops a repeated event from advancing the queue
				// twice.
				nextItem.InitializeComplete += OnItemInitialized;
				nextItem.Initialize();
			}
			else
			{
				FinishStartup();
			}
		}

		private void FinishStartup()
		{
			// Elapsed time is counted from Start, so it includes the splash wait.
			EventTracker.Instance.SendEvent("Loaded", new Dictionary<string, object>
			{
				{"Time", (DateTime.UtcNow - _startTime).TotalSeconds}
			});

			EventTracker.Instance.SendEvent(_startupFinishedEvent);

			_sceneManager.FinalizeInitialization();
		}
	}
}
