using UnityEngine;

namespace ZenteNix.UnityUtilities
{
    public static class GameObjectUtils
    {
        /// <summary>
        /// Clones the prefab under parent, keeping the prefab's local placement; without a parent
        /// the clone is a root object.
        /// </summary>
        public static T InstantiateChild<T>(this T prefab, GameObject parent = null) where T : Component
        {
            return Object.Instantiate(prefab, parent != null ? parent.transform : null);
        }

        public static GameObject InstantiateChild(this GameObject prefab, GameObject parent = null)
        {
            return Object.Instantiate(prefab, parent != null ? parent.transform : null);
        }

        /// <summary>
        /// The T on the active object tagged tag, or null when there is no such object or component.
        /// </summary>
        public static T FindWithTag<T>(string tag) where T : Component
        {
            var tagged = GameObject.FindWithTag(tag);
            return tagged != null ? tagged.GetComponent<T>() : null;
        }
    }
}
