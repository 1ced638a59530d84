// Stand-in for the Android device (Java side of the game's Android helpers): a plain device with no Google Play
// services, whose dialogs, shortcuts and rating page are written to the log.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Finds a class by the last dot-separated part of the Java name, then logs or returns fixed
	/// answers.
	/// </summary>
	internal static class AndroidDevice
	{
		internal static Type FindClass(string className)
		{
			switch (className.Substring(className.LastIndexOf('.') + 1))
			{
				case "SystemHelper": return typeof(SystemHelper);
				case "PushHelper": return typeof(PushHelper);
				case "RateAppHelper": return typeof(RateAppHelper);
				case "AchieveHelper": return typeof(AchieveHelper);
			}
			return null;
		}

		internal static void Log(string text)
		{
			Debug.Log("Android ~ " + text);
		}

		public class SystemHelper
		{
			public static SystemHelper getInstance() { return new SystemHelper(); }

			public string getLanguageCode()
			{
				string name = CultureInfo.CurrentUICulture.Name;
				// The invariant culture's name is empty, so it is reported as en-US.
				return name.Length == 0 ? "en-US" : name;
			}

			public void keepForeground(bool keep) { Log("keepForeground " + keep); }
			public void removeShortcut() { Log("removeShortcut"); }
			public void addShortcut() { Log("addShortcut"); }
			public void showUpdateMessageBox(string title, string text, string yes, string no) { Log("update box: " + title + " / " + text); }
			public string getEmail() { return string.Empty; }
		}

		public class PushHelper
		{
			public static PushHelper getInstance() { return new PushHelper(); }
			public bool checkPlayServices(bool showDialog) { return false; }
			public void initialize(bool enable) { Log("push initialize " + enable); }
		}

		public class RateAppHelper
		{
			public static RateAppHelper getInstance() { return new RateAppHelper(); }
			public void vote() { Log("rate app page opened"); }
		}

		public class AchieveHelper
		{
			public static AchieveHelper getInstance() { return new AchieveHelper(); }
			public void send(int id, string title, string text, bool isPublic, bool again) { Log("achievement " + id + ": " + title); }
		}
	}
}
