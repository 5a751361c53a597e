using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Changes the active scene through the scene manager; the no-argument form (for buttons) goes
	/// to the serialized scene.
	/// </summary>
	public class SceneChanger : MonoBehaviour
	{
		[SerializeField]
		private string _sceneName;

		public void ChangeScene()
		{
			ChangeScene(_sceneName);
		}

		public void ChangeScene(string sceneName)
		{
			FindObjectOfType<SceneManager>().ChangeActiveScene(sceneName);
		}
	}
}
