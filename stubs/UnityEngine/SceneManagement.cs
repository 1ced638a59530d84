// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are built by actions that the player program registers under their names.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal int m_handle;
		internal string m_name;
		internal int m_buildIndex;

		public string name
		{
			get { return m_name; }
		}

		public bool IsValid()
		{
			return m_name != null;
		}
	}

	public static class SceneManager
	{
		private static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
		private static Scene s_active = new Scene { m_name = string.Empty, m_buildIndex = 0 };

		// The player program registers each scene (in build order) with the action that makes its objects.
		public static void RegisterScene(string name, Action build)
		{
			int index = IndexOf(name);
			if (index >= 0)
			{
				s_scenes[index] = new KeyValuePair<string, Action>(name, build);
				return;
			}
			s_scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		// A scene bundle's scenes can no longer be loaded once the bundle is unloaded.
		internal static void UnregisterScene(string name)
		{
			int index = IndexOf(name);
			if (index >= 0)
			{
				s_scenes.RemoveAt(index);
			}
		}

		internal static bool HasScene(string name)
		{
			return IndexOf(name) >= 0;
		}

		private static int IndexOf(string name)
		{
			for (int i = 0; i < s_scenes.Count; i++)
			{
				if (s_scenes[i].Key == name)
				{
					return i;
				}
			}
			return -1;
		}

		public static Scene GetActiveScene()
		{
			return s_active;
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_scenes.Count)
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Load(sceneBuildIndex, mode, null);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			int index = IndexOf(sceneName);
			if (index < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Load(index, mode, null);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			int index = IndexOf(sceneName);
			if (index < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			// Completes at the end of the current frame, like LoadScene, unlike Unity, which loads
			// in the background over several frames. Here priority and allowSceneActivation have
			// no effect.
			AsyncOperation op = new AsyncOperation();
			Load(index, mode, op);
			return op;
		}

		// Loads at the end of the current frame, as the player does.
		private static void Load(int index, LoadSceneMode mode, AsyncOperation op)
		{
			PlayerLoop.AtEndOfFrame(delegate
			{
				if (mode == LoadSceneMode.Single)
				{
					GameObject.DestroySceneObjects();
					s_active = new Scene { m_name = s_scenes[index].Key, m_buildIndex = index, m_handle = index + 1 };
					PlayerLoop.LevelLoadTime = Time.time;
				}
				s_scenes[index].Value();
				if (mode == LoadSceneMode.Single)
				{
					PlayerLoop.SendToAll("OnLevelWasLoaded", index);
				}
				if (op != null)
				{
					op.Complete();
				}
			});
		}
	}
}
