// Stand-in for the Facebook SDK for Unity (FB, FBResult, Facebook.HttpMethod): sign-in is not reachable here, so no user is ever signed in.
using System;
using System.Collections.Generic;

namespace Facebook
{
	public enum HttpMethod
	{
		GET
	}
}

/// <summary>The answer handed to a callback: the response body or the error.</summary>
public class FBResult
{
	private readonly string text;
	private readonly string error;

	public FBResult(string text, string error)
	{
		this.text = text;
		this.error = error;
	}

	public string Text { get { return text; } }
	public string Error { get { return error; } }
}

/// <summary>
/// Facebook cannot be reached from here: Init completes locally, a login ends with an error and
/// no session, and every Graph request or dialog answers with the same error, one frame later.
/// </summary>
public static class FB
{
	private const string NotReachable = "Facebook is not reachable";

	/// <summary>Always false: no sign-in completes here.</summary>
	public static bool IsLoggedIn { get { return false; } }

	public static void Init(Action onInitComplete, Action<bool> onHideUnity)
	{
		if (onInitComplete != null)
			onInitComplete();
	}

	public static void Login(string scope, Action<FBResult> callback)
	{
		Answer(callback);
	}

	public static void API(string query, Facebook.HttpMethod method, Action<FBResult> callback)
	{
		Answer(callback);
	}

	/// <summary>No request dialog opens; the refusal goes to the log.</summary>
	public static void AppRequest(string message, string[] to, string[] excludeIds, List<object> filters)
	{
		UnityEngine.Debug.Log("FB.AppRequest: " + NotReachable);
	}

	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription,
		string picture, string mediaSource, string actionName, string actionLink, string reference,
		Dictionary<string, string[]> properties, Action<FBResult> callback)
	{
		Answer(callback);
	}

	/// <summary>As the SDK does, the answer comes on a later frame, after the caller has returned.</summary>
	private static void Answer(Action<FBResult> callback)
	{
		if (callback != null)
			UnityEngine.PlayerLoop.AtEndOfFrame(() => callback(new FBResult(string.Empty, NotReachable)));
	}
}
