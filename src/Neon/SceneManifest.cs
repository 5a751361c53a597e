/*
 * Marks where SceneLoader takes a loaded scene's content from; setting Objects copies the
 * collection into an array.
 */
namespace ZenteNix.Neon
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class SceneManifest : MonoBehaviour
    {
        public ICollection<GameObject> Objects { get { return _objects; } set { _objects = value.ToArray(); } }
        [SerializeField] private GameObject[] _objects;
    }
}
