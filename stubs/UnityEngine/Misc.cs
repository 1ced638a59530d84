// Stand-in for the Unity engine (UnityEngine): PlayerPrefs (kept in a file under persistentDataPath), Random, SystemInfo and small engine services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Each setter below calls Save, so in this stub every change rewrites the whole file at once,
	/// whereas Unity keeps changes in memory until Save is called or the application quits.
	/// </summary>
	public sealed class PlayerPrefs
	{
		private static Dictionary<string, string> s_values;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
		}

		// One "key=type:value" per line, with '\' escapes for newlines and backslashes.
		private static Dictionary<string, string> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
						{
							int eq = line.IndexOf('=');
							if (eq > 0)
							{
								s_values[Unescape(line.Substring(0, eq))] = Unescape(line.Substring(eq + 1));
							}
						}
					}
				}
				return s_values;
			}
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
		}

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					i++;
					sb.Append(s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i] == 'e' ? '=' : s[i]);
				}
				else
				{
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}

		public static void Save()
		{
			lock (typeof(PlayerPrefs))
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> p in Values)
				{
					sb.Append(Escape(p.Key)).Append('=').Append(Escape(p.Value)).Append('\n');
				}
				File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
			}
		}

		private static void Set(string key, string typed)
		{
			Values[key] = typed;
			Save();
		}

		private static string Get(string key, char type)
		{
			string v;
			if (Values.TryGetValue(key, out v) && v.Length >= 2 && v[0] == type && v[1] == ':')
			{
				return v.Substring(2);
			}
			return null;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, "i:" + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			int r;
			string v = Get(key, 'i');
			return v != null && int.TryParse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, "f:" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float r;
			string v = Get(key, 'f');
			return v != null && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, "s:" + (value ?? string.Empty));
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, 's') ?? defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Save();
			}
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
	}

	public sealed class Random
	{
		private static System.Random s_random = new System.Random();

		// Upper bound excluded.
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return s_random.Next(min, max);
		}

		// Upper bound included.
		public static float Range(float min, float max)
		{
			return min + (float)s_random.NextDouble() * (max - min);
		}

		public static float value
		{
			get { return (float)s_random.NextDouble(); }
		}

		public static Quaternion rotation
		{
			get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
		}
	}

	public sealed class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			// A random GUID is made once and kept in a file under persistentDataPath, unlike
			// Unity, which derives the identifier from the device's hardware.
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "device_id.txt");
				if (!File.Exists(path))
				{
					File.WriteAllText(path, Guid.NewGuid().ToString("N"));
				}
				return File.ReadAllText(path).Trim();
			}
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static bool supportsShadows
		{
			// This is always false in this stub, whereas Unity reports whether the graphics device
			// supports shadows.
			get { return false; }
		}
	}

	public sealed class RenderSettings
	{
		public static Material skybox { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static Color ambientLight { get; set; }
	}

	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1
	}

	public class Cursor
	{
		public static bool visible { get; set; } = true;

		internal static Texture2D current { get; private set; }

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			// Only the texture is kept here; the hotspot and cursor mode are ignored and no cursor
			// is drawn, unlike Unity, which changes the visible cursor.
			current = texture;
		}
	}

	public enum FullScreenMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3
	}

	public class Handheld
	{
		// There is no screen to play the movie on; the call returns as when the movie has ended.
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			return true;
		}

		public static void Vibrate()
		{
		}
	}

	// Immediate-mode drawing calls: there is nothing to draw on.
	public sealed class GL
	{
		public const int TRIANGLES = 4;
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;
		public const int LINES = 1;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadOrtho()
		{
		}

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Color(Color c)
		{
		}

		public static void Vertex(Vector3 v)
		{
		}

		public static void Vertex3(float x, float y, float z)
		{
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			// No Awake or OnEnable message is sent to the new instance here, unlike Unity, which
			// calls both when it creates a ScriptableObject.
			return (ScriptableObject)Activator.CreateInstance(type, true);
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
