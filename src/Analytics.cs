// Usage statistics: no service here, each event and screen is only logged.
using System.Collections.Generic;

public class Analytics
{
	/// <summary>
	/// Created together with the class, so Instance never returns null and needs no setup call.
	/// </summary>
	protected static Analytics instance = new Analytics();

	//-------------------------------------------------------------
	public static Analytics Instance {
		get { return instance; }
	}

	//-------------------------------------------------------------
	public void logEvent(string name)
	{
		ConsoleLog.Log("Analytics event " + name);
	}

	//-------------------------------------------------------------
	public void logEvent(string name, Dictionary<string, string> parameters)
	{
		// Parameters are folded into the name in dictionary enumeration order, e.g. "win" with
		// {map=a} logs "Analytics event win map=a"; a null dictionary throws in the foreach.
		foreach (KeyValuePair<string, string> kv in parameters)
			name += " " + kv.Key + "=" + kv.Value;
		logEvent(name);
	}

	//-------------------------------------------------------------
	public void logScreen(string name)
	{
		ConsoleLog.Log("Analytics screen " + name);
	}
}
