using System;
using System.Collections;
using UnityEngine;

namespace ZenteNix.UnityUtilities
{
    /// <summary>
    /// A coroutine with no owning behaviour. It runs on a shared runner object, made in the active
    /// scene when first needed and made again if it was destroyed.
    /// </summary>
    public class TrackedCoroutine
    {
        private static Runner _runner;

        private readonly Func<IEnumerator> _routine;

        private TrackedCoroutine(Func<IEnumerator> routine)
        {
            _routine = routine;
        }

        public static TrackedCoroutine Create(Func<IEnumerator> routine, string name)
        {
            return new TrackedCoroutine(routine);
        }

        public void Run()
        {
            if (_runner == null)
                _runner = new GameObject("TrackedCoroutineRunner").AddComponent<Runner>();

            _runner.StartCoroutine(_routine());
        }

        private class Runner : MonoBehaviour
        {
        }
    }
}
