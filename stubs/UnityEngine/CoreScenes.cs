// Stand-in for Unity's engine: scenes (built by the host's registered builders) and pointer event interfaces.
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal SceneData data;
		public string name => data?.name;
		public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Select(t => t.go).ToArray();
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.Load(sceneName, mode == LoadSceneMode.Single, false);
		// Built at the start of a later frame; isDone from then on.
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			Engine.asyncLoads.Add(() => { Engine.Load(sceneName, mode == LoadSceneMode.Single, false); op.done = true; });
			return op;
		}
		public static Scene GetSceneByName(string name) => new Scene { data = Engine.scenes.FirstOrDefault(s => s.name == name) };
		public static bool UnloadScene(string sceneName)
		{
			var s = Engine.scenes.FirstOrDefault(x => x.name == sceneName);
			if (s != null) Engine.Unload(s);
			return s != null;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class PointerEventData
	{
		public GameObject pointerPress;
	}
}
