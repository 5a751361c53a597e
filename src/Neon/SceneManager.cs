/*
 * Manages additive scene loading under three stacked UI layers: scenes, dialogs and a top-most
 * layer. Startup is a chain of callbacks: Initialize loads the loading scene into the top-most
 * layer, OnLoadingSceneLoaded then loads each persistent scene in order, and the initial scene
 * loads last before InitializeComplete fires, with everything except the loading scene still
 * inactive. FinalizeInitialization shows those scenes and hides the loading screen.
 * ChangeActiveScene swaps the single active scene while the persistent scenes stay loaded. The
 * nested SceneLoader moves each scene's content into a fresh root object and unloads the Unity
 * scene.
 */
namespace ZenteNix.Neon
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using ZenteNix.UnityUtilities;

    public class SceneManager : MonoBehaviour, IStartupInitializable
    {
        [SerializeField] private string _loadingSceneName;
        [SerializeField] private string[] _persistentSceneNames;
        [SerializeField] private string _initialSceneName;
        [SerializeField] private FpsTracker _fpsTracker;
        /// <summary>
        /// With the defaults, dialogs sit at z -500 and the top-most layer at z -1000, while the
        /// scene layer stays at 0.
        /// </summary>
        [SerializeField] private float _dialogLayerZOffset = -500.0f;
        [SerializeField] private float _topMostLayerZOffset = -1000.0f;

        private GameObject _loadingScene;
        private GameObject _activeScene;
        private string _activeSceneName;
        /// <summary>
        /// Created in OnLoadingSceneLoaded; FinalizeInitialization and ChangeActiveScene both
        /// iterate it, so startup must have reached that point first.
        /// </summary>
        private List<GameObject> _loadedPersistentScenes;
        private Transform _sceneLayer;
        public Transform DialogLayer { get { return _dialogLayer; } }
        private Transform _dialogLayer;
        private Transform _topMostLayer;
        public Transform TopMostLayer { get { return _topMostLayer; } }

        public event System.EventHandler InitializeComplete = delegate { };

        public void Initialize()
        {
            _sceneLayer = CreateLayer("SceneLayer", 0.0f);
            _dialogLayer = CreateLayer("DialogsLayer", _dialogLayerZOffset);
            _topMostLayer = CreateLayer("TopMostLayer", _topMostLayerZOffset);
            var loader = new SceneLoader(SceneLoader.LoadMode.Synchronous, _loadingSceneName, this, _topMostLayer);
            // The loading scene starts visible so it covers the screen while the other scenes
            // load.
            loader.StartDeactivated = false;
            loader.Complete += OnLoadingSceneLoaded;
            loader.Load();
        }

        /// <summary>
        /// Meant for after InitializeComplete: the persistent scenes and the initial scene were
        /// loaded inactive and receive OnSceneLoaded here as they are activated.
        /// </summary>
        public void FinalizeInitialization()
        {
            // re-activate the persistent scenes
            foreach (var persistentScene in _loadedPersistentScenes)
            {
                SetSceneActive(persistentScene, true);
            }

            // Without an active scene, neither the location property nor fps tracking is touched.
            if (_activeScene != null)
            {
                // update location
                EventTracker.Instance.PersistentProperties["Location"] = _activeSceneName;
                
                // activate the active scene
                SetSceneActive(_activeScene, true);

                //Start Fps Tracking
                _fpsTracker.StartTracking();
            }

            if (_loadingScene != null)
            {
                SetSceneActive(_loadingScene, false);
            }
        }

        /// <summary>
        /// Persistent scenes are notified first, then the loading scene is shown and the old scene
        /// is torn down before the new one loads asynchronously into the scene layer.
        /// </summary>
        public void ChangeActiveScene(string sceneName)
        {
            foreach (var persistentScene in _loadedPersistentScenes)
            {
                persistentScene.BroadcastMessage("OnSceneChanged", SendMessageOptions.DontRequireReceiver);
            }

            // show the loading scene while the new scene loads
            if (_loadingScene != null)
            {
                SetSceneActive(_loadingScene, true);
            }

            if (_activeScene != null)
            {
                // The old scene's fps sample is submitted before the scene is destroyed; tracking
                // restarts once the new scene is active.
                _fpsTracker.StopTracking().Submit();
                Destroy(_activeScene);
                UnityEngine.SceneManagement.SceneManager.UnloadScene(_activeSceneName);
            }

            var loader = new SceneLoader(SceneLoader.LoadMode.Asynchronous, sceneName, this, _sceneLayer);
            loader.Complete += (sender, e) =>
                {
                    _activeScene = loader.LoadedRoot;
                    _activeSceneName = loader.SceneName;

                    if (_loadingScene != null)
                    {
                        // Hiding the loading scene waits one frame, so it is still up in the frame
                        // where the new scene is activated below.
                        StartCoroutine(DelayedSetSceneActive(_loadingScene, false, 1));
                    }

                    // Moving the new root to the first sibling position keeps it ahead of the
                    // persistent scenes that share the scene layer.
                    _activeScene.transform.SetAsFirstSibling();

                    // update location
                    EventTracker.Instance.PersistentProperties["Location"] = sceneName;
                    // The time is the seconds SceneLoader measured from the start of its coroutine
                    // to completion.
                    EventTracker.Instance.SendEvent("Loaded", new Dictionary<string, object> { { "Time", loader.LoadTime } });

                    SetSceneActive(_activeScene, true);
                    _fpsTracker.StartTracking();
                };
            loader.Load();
        }

        /// <summary>
        /// Both branches broadcast while the scene is active: OnSceneLoaded after activation, and
        /// OnSceneDestroyed before deactivation.
        /// </summary>
        private static void SetSceneActive(GameObject scene, bool active)
        {
            if (active)
            {
                scene.SetActive(true);
                scene.BroadcastMessage("OnSceneLoaded", SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                scene.BroadcastMessage("OnSceneDestroyed", SendMessageOptions.DontRequireReceiver);
                scene.SetActive(false);
            }
        }

        private System.Collections.IEnumerator DelayedSetSceneActive(GameObject scene, bool active, int frameDelay)
        {
            // Post-decrement makes a delay of 1 wait exactly one frame: the first check sees 1 and
            // yields, the second sees 0 and exits.
            while (frameDelay-- > 0)
                yield return 0;

            SetSceneActive(scene, active);
        }

        /// <summary>
        /// Creates a child RectTransform stretched over this object with full anchors and zero
        /// offsets; layers differ only in their z position.
        /// </summary>
        private Transform CreateLayer(string name, float zOffset)
        {
            var layer = new GameObject(name, typeof(RectTransform));
            var rect = layer.GetComponent<RectTransform>();
            rect.SetParent(transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            rect.anchoredPosition3D = new Vector3(0.0f, 0.0f, zOffset);
            return rect;
        }

        private void OnLoadingSceneLoaded(object sender, System.EventArgs e)
        {
            var loader = sender as SceneLoader;
            if (loader != null)
            {
                loader.Complete -= OnLoadingSceneLoaded;
                _loadingScene = loader.LoadedRoot;

                _loadedPersistentScenes = new List<GameObject>(_persistentSceneNames.Length);
                // The shared enumerator drives a chain: each finished load calls
                // LoadNextPersistentScene again, so persistent scenes load one at a time in array
                // order.
                LoadNextPersistentScene(((IEnumerable<string>)_persistentSceneNames).GetEnumerator());
            }
        }

        /// <summary>
        /// Once the enumerator is exhausted, which happens immediately for an empty array, the
        /// initial scene is loaded and OnInitialSceneLoaded ends startup.
        /// </summary>
        private void LoadNextPersistentScene(System.Collections.Generic.IEnumerator<string> iterator)
        {
            if (!iterator.MoveNext())
            {
                var initialSceneLoader = new SceneLoader(SceneLoader.LoadMode.Asynchronous, _initialSceneName, this, _sceneLayer);
                initialSceneLoader.Complete += OnInitialSceneLoaded;
                initialSceneLoader.Load();
                return;
            }

            var persistentSceneLoader = new SceneLoader(SceneLoader.LoadMode.Asynchronous, iterator.Current, this, _sceneLayer);
            // Persistent scenes stay inactive until FinalizeInitialization activates them.
            persistentSceneLoader.StartDeactivated = true;
            persistentSceneLoader.Complete += (s, e) =>
                {
                    _loadedPersistentScenes.Add(persistentSceneLoader.LoadedRoot);
                    LoadNextPersistentScene(iterator);
                };
            persistentSceneLoader.Load();
        }

        /// <summary>
        /// The initial scene keeps SceneLoader's default StartDeactivated of true, so it is still
        /// inactive when InitializeComplete fires.
        /// </summary>
        private void OnInitialSceneLoaded(object sender, System.EventArgs e)
        {
            var loader = sender as SceneLoader;

            if (loader != null)
            {
                loader.Complete -= OnInitialSceneLoaded;
                _activeScene = loader.LoadedRoot;
                _activeSceneName = loader.SceneName;
                _activeScene.transform.SetAsFirstSibling();
                InitializeComplete(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Loads one scene additively in a coroutine on the owner, moves its content under a new
        /// root GameObject named after the scene, unloads the Unity scene, and raises Complete with
        /// LoadedRoot and LoadTime set.
        /// </summary>
        private class SceneLoader
        {
            public enum LoadMode
            {
                Synchronous,
                Asynchronous,
            }

            private LoadMode _loadMode;
            private string _sceneName;
            private MonoBehaviour _coroutineOwner;
            private Transform _parent;
            private System.DateTime _startTime;

            public event System.EventHandler Complete = delegate { };

            public bool StartDeactivated { get; set; }
            public GameObject LoadedRoot { get; private set; }
            public string SceneName { get { return _sceneName; } }
            public double LoadTime { get; private set; }

            public SceneLoader(LoadMode loadMode, string sceneName, MonoBehaviour coroutineOwner, Transform parent)
            {
                _loadMode = loadMode;
                _sceneName = sceneName;
                _coroutineOwner = coroutineOwner;
                _parent = parent;
                // Loads default to inactive; callers opt out by setting StartDeactivated to false
                // before calling Load.
                StartDeactivated = true;
                _startTime = System.DateTime.UtcNow;
            }

            public void Load()
            {
                _coroutineOwner.StartCoroutine(CoLoad());
            }

            private System.Collections.IEnumerator CoLoad()
            {
                var startTime = System.DateTime.UtcNow;

                Scene scene;
                if (_loadMode == LoadMode.Synchronous)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(_sceneName, LoadSceneMode.Additive);
                    scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(_sceneName);
                }
                else
                {
                    var async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Additive);
                    // Polls each frame until the asynchronous load finishes, so in this mode
                    // Complete is raised on a later frame.
                    while (!async.isDone)
                        yield return null;

                    scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(_sceneName);
                }

                var manifests = new List<SceneManifest>(4);

                // Manifests are searched below every root object; GetComponentsInChildren without
                // arguments skips inactive objects.
                var rootObjects = scene.GetRootGameObjects();

                foreach (var rootObject in rootObjects)
                    manifests.AddRange(rootObject.GetComponentsInChildren<SceneManifest>());

                // The new root is created in the currently active scene, so content reparented
                // under it leaves the loaded scene before that scene is unloaded.
                var loadedInstance = new GameObject(scene.name, typeof(RectTransform));
                LoadedRoot = loadedInstance;

                Debug.LogFormat("scene {0} has {1} manifests", scene.name, manifests.Count);

                if (manifests.Count > 0)
                {
                    foreach (var manifest in manifests)
                    {
                        var rect = manifest.GetComponent<RectTransform>();
                        var rectParent = manifest.transform.parent != null ? manifest.transform.parent.GetComponent<RectTransform>() : null;
                        // Stretching applies only when the manifest's rect is anchored across its
                        // parent's full area, from (0,0) to (1,1), and that parent has a
                        // RectTransform.
                        var shouldStretch = rect != null && rect.anchorMin == Vector2.zero && rect.anchorMax == Vector2.one && rectParent != null;

                        // reparent manifest, then destroy its old parent
                        var oldParent = manifest.transform.parent.gameObject;

                        int siblingIndex = 0;

                        if (shouldStretch)
                        {
                            // stretch parent rect on child
                            var parentRect = loadedInstance.GetComponent<RectTransform>();
                            parentRect.SetParent(_parent, false);
                            parentRect.StretchIn(rectParent);
                            // An old parent at sibling index 2 places the manifest at index 3
                            // under the new root; without stretching the manifest goes to index 0.
                            siblingIndex = rectParent.GetSiblingIndex() + 1;
                        }

                        // The manifest is deactivated before its children move to the new root and
                        // it joins them as a sibling, so only the manifest itself ends up
                        // inactive.
                        manifest.gameObject.SetActive(false);

                        // parent children under new instance
                        var children = Enumerable.Range(0, manifest.transform.childCount).Select(i => manifest.transform.GetChild(i)).ToArray();
                        // The children are copied into an array first, because reparenting while
                        // indexing would shift the remaining child indexes.
                        foreach (var child in children)
                            child.SetParent(loadedInstance.transform, false);

                        manifest.transform.SetParent(loadedInstance.transform, false);
                        manifest.transform.SetSiblingIndex(siblingIndex);
                        // DestroyImmediate removes the manifest's former parent, along with
                        // anything still under it, in the same frame and before the scene unloads.
                        DestroyImmediate(oldParent);
                    }

                }
                else
                {

                    // copy all objects
                    foreach (var rootObject in rootObjects)
                        rootObject.transform.SetParent(loadedInstance.transform, false);

                    // parent loaded display
                    loadedInstance.transform.SetParent(_parent, false);
                }

                // The root's active state is set once, after all content is in place.
                LoadedRoot.SetActive(!StartDeactivated);

                UnityEngine.SceneManagement.SceneManager.UnloadScene(_sceneName);

                // Measured from the coroutine's own start, so it includes the frames spent waiting
                // in asynchronous mode.
                var elapsedTime = (System.DateTime.UtcNow - startTime).TotalSeconds;
                Debug.LogFormat("SceneLoader finished with load time {0}", elapsedTime);

                LoadTime = elapsedTime;
                Complete(this, System.EventArgs.Empty);
            }
        }
    
    }
}
