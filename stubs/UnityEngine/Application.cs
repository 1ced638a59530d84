// Stand-in for the Unity engine (UnityEngine): Application (paths, platform, quit, log callbacks, level loading) and Screen.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		private static LogCallback s_logHandler;

		// The player program may set these through the environment before the first frame.
		public static string dataPath
		{
			get { return FromEnv("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "Assets")); }
		}

		public static string streamingAssetsPath
		{
			get { return FromEnv("UNITY_STREAMING_ASSETS_PATH", Path.Combine(dataPath, "StreamingAssets")); }
		}

		public static string persistentDataPath
		{
			get
			{
				string path = FromEnv("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity", "shooter"));
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static RuntimePlatform platform
		{
			get
			{
				RuntimePlatform p;
				string v = Environment.GetEnvironmentVariable("UNITY_PLATFORM");
				if (!string.IsNullOrEmpty(v) && Enum.TryParse(v, true, out p))
				{
					return p;
				}
				// Falls back to LinuxPlayer whatever the host system is, unlike Unity, which
				// reports the platform it runs on.
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static bool isPlaying
		{
			// Always true in this stub, unlike Unity, where it is false in the editor outside Play
			// mode.
			get { return true; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		private static string FromEnv(string name, string fallback)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? fallback : v;
		}

		public static void Quit()
		{
			// Only sets a flag for the player loop here; Unity closes the running player.
			PlayerLoop.QuitRequested = true;
		}

		// Opens the address with the system's handler, as the player would hand it to the browser.
		public static void OpenURL(string url)
		{
			// Only logs the address in this stub; Unity opens it in the system's handler.
			Debug.Log("Application.OpenURL: " + url);
		}

		// A call into the hosting web page: there is no page, so it is logged.
		public static void ExternalCall(string functionName, params object[] args)
		{
			Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())) + ")");
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			s_logHandler = handler;
		}

		public static event LogCallback logMessageReceived;

		internal static void DispatchLog(string condition, string stackTrace, LogType type)
		{
			LogCallback h = s_logHandler;
			if (h != null)
			{
				h(condition, stackTrace, type);
			}
			LogCallback e = logMessageReceived;
			if (e != null)
			{
				e(condition, stackTrace, type);
			}
		}

		public static bool CanStreamedLevelBeLoaded(string levelName)
		{
			return SceneManagement.SceneManager.HasScene(levelName);
		}

		public static void LoadLevel(int index)
		{
			SceneManagement.SceneManager.LoadScene(index);
		}

		public static void LoadLevel(string name)
		{
			SceneManagement.SceneManager.LoadScene(name);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return SceneManagement.SceneManager.LoadSceneAsync(levelName, SceneManagement.LoadSceneMode.Additive);
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public sealed class Screen
	{
		private static int s_width = 1280;
		private static int s_height = 720;

		public static int width
		{
			get { return s_width; }
		}

		public static int height
		{
			get { return s_height; }
		}

		public static float dpi { get; internal set; } = 96f;

		public static bool fullScreen { get; set; }

		public static bool showCursor { get; set; } = true;

		public static bool lockCursor { get; set; }

		public static int sleepTimeout { get; set; }

		public static Resolution currentResolution
		{
			// A fixed 1280 x 720 at 60 Hz in this stub, unlike Unity, which reports the display's
			// current mode.
			get { return new Resolution { width = 1280, height = 720, refreshRate = 60 }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_width = width;
			s_height = height;
			fullScreen = fullscreen;
		}
	}
}
