/*
 * Asset, creatable from the asset menu, that pairs names with prize animation controllers. It
 * exposes the pairs as lookup dictionaries in both directions. ToDictionary throws on a duplicate
 * or null key, so names must be unique and non-null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenteNix.Neon
{
    [CreateAssetMenu]
    public class PrizeAnimationMappings : ScriptableObject
    {
        [System.Serializable]
        public class Mapping
        {
            [SerializeField]
            private string _name;

            [SerializeField]
            private PrizeAnimationController _prizeAnimation;

            public string Name { get { return _name; } }
            public PrizeAnimationController PrizeAnimation { get { return _prizeAnimation; } }
        }

        [SerializeField]
        private Mapping[] _mappings;

        public IDictionary<string, PrizeAnimationController> ToDictionary()
        {
            return _mappings.ToDictionary(x => x.Name, x => x.PrizeAnimation);
        }

        public IDictionary<PrizeAnimationController, string> ToReverseDictionary()
        {
            // The controller is the key here, so the same controller under two names, or an empty
            // entry, makes this throw even when the forward lookup works.
            return _mappings.ToDictionary(x => x.PrizeAnimation, x => x.Name);
        }
    }
}
