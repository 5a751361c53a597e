using System;
using System.Collections;
using UnityEngine;

namespace ZenteNix.UnityUtilities
{
    /// <summary>
    /// Runs several coroutines side by side on one owner. The routine StartAll returns ends once
    /// all of them have ended.
    /// </summary>
    public class MultiCoroutine
    {
        private readonly IEnumerator[] _routines;
        private readonly MonoBehaviour _owner;

        public MultiCoroutine(IEnumerator[] routines, MonoBehaviour owner)
        {
            _routines = routines;
            _owner = owner;
            Remaining = routines.Length;
        }

        /// <summary>
        /// Raised as each routine ends, after Remaining has counted it off.
        /// </summary>
        public event EventHandler CoroutineFinished = delegate { };

        public int Remaining { get; private set; }

        public static IEnumerator YieldMultiple(IEnumerator[] routines, MonoBehaviour owner)
        {
            return new MultiCoroutine(routines, owner).StartAll();
        }

        public IEnumerator StartAll()
        {
            foreach (var routine in _routines)
                _owner.StartCoroutine(Track(routine));

            while (Remaining > 0)
                yield return null;
        }

        private IEnumerator Track(IEnumerator routine)
        {
            yield return routine;
            Remaining--;
            CoroutineFinished(this, EventArgs.Empty);
        }
    }
}
