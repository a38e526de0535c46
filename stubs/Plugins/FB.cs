// Stands in for the Facebook SDK's FB: a plain stand-in that never signs in; every call answers at once.
using System;
using System.Collections.Generic;

public delegate void FacebookDelegate(FBResult result);

public static class FB
{
	public static bool IsLoggedIn { get { return false; } }
	public static string UserId { get { return ""; } }
	public static string AccessToken { get { return ""; } }

	public static void Init(Action onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, Action<bool> onHideUnity, string authResponse)
	{
		// Every argument other than the callback is ignored, and the callback runs before Init
		// returns.
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		Answer(callback, "cancelled");
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData)
	{
		Answer(callback, "not logged in");
	}

	public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
	{
		Answer(callback, "not logged in");
	}

	static void Answer(FacebookDelegate callback, string error)
	{
		if (callback != null) callback(new FBResult(null, error));
	}
}
