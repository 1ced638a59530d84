// Stand-in for the Unity engine (UnityEngine): Resources (files under the data folder's Resources/) and AssetBundle (a table of named assets).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class Resources
	{
		private static readonly string[] s_textExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		private static string Root
		{
			get { return Path.Combine(Application.dataPath, "Resources"); }
		}

		// A text or binary file under Resources/ loads as a TextAsset named after it.
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string basePath = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
			if (File.Exists(basePath + ".prefab") && systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
			{
				return ViewReader.LoadPrefab(basePath + ".prefab", Path.GetFileName(path));
			}
			foreach (string ext in s_textExtensions)
			{
				string file = basePath + ext;
				if (File.Exists(file) && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				{
					TextAsset asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileName(path);
					return asset;
				}
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			Object[] all = Object.FindObjectsOfTypeAllInternal(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
			{
				result[i] = (T)all[i];
			}
			return result;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Object.FindObjectsOfTypeAllInternal(type);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			GC.Collect();
			// Already complete when returned, after a blocking garbage collection, whereas Unity's
			// unload finishes asynchronously over later frames.
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		/// <summary>
		/// Empty in this stub, while Unity frees the given asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}
	}

	public sealed class AssetBundle : Object
	{
		private readonly List<Object> m_assets = new List<Object>();

		public AssetBundle(Object mainAsset, IEnumerable<Object> assets)
		{
			this.mainAsset = mainAsset;
			if (mainAsset != null)
			{
				m_assets.Add(mainAsset);
			}
			if (assets != null)
			{
				foreach (Object o in assets)
				{
					if (!m_assets.Contains(o))
					{
						m_assets.Add(o);
					}
				}
			}
		}

		public Object mainAsset { get; private set; }

		internal List<string> m_scenes = new List<string>();

		// A view file loads as its scenes and assets (ViewReader); other bytes load as one text asset, the main asset.
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			if (binary != null && ViewReader.IsView(binary))
			{
				return ViewReader.ReadBundle(binary);
			}
			// Bytes that are not a view file still make a bundle here, holding one text asset.
			// Unity gives null for data that is not an asset bundle.
			TextAsset main = new TextAsset(binary ?? new byte[0]);
			main.name = "main";
			return new AssetBundle(main, null);
		}

		public bool Contains(string name)
		{
			return Load(name) != null;
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			foreach (Object o in m_assets)
			{
				if (string.Equals(o.name, name, StringComparison.OrdinalIgnoreCase) && type.IsInstanceOfType(o))
				{
					return o;
				}
			}
			return null;
		}

		public Object LoadAsset(string name)
		{
			return Load(name);
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)Load(name, typeof(T));
		}

		public Object[] LoadAll()
		{
			return m_assets.ToArray();
		}

		public Object[] LoadAll(Type type)
		{
			return m_assets.FindAll(type.IsInstanceOfType).ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in m_assets)
				{
					DestroyNow(o);
				}
			}
			m_assets.Clear();
			mainAsset = null;
			foreach (string scene in m_scenes)
			{
				SceneManagement.SceneManager.UnregisterScene(scene);
			}
			m_scenes.Clear();
		}
	}
}
