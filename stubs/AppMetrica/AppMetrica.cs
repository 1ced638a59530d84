// Stand-in for the AppMetrica (Yandex) analytics SDK: reported events are written to the log, nothing is sent.
public class AppMetrica
{
	private static readonly AppMetrica instance = new AppMetrica();

	public static AppMetrica Instance { get { return instance; } }

	public void ReportEvent(string message)
	{
		UnityEngine.Debug.Log("AppMetrica event: " + message);
	}
}
