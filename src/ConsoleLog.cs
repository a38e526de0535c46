// The game's logger: prints each line, and once InitInstance has run keeps what the engine logs so it can be sent to support.
using System.Text;
using UnityEngine;

public class ConsoleLog
{
	protected static ConsoleLog instance;

	protected StringBuilder lines = new StringBuilder();
	protected bool active = true;

	//-------------------------------------------------------------
	public static ConsoleLog Instance {
		get { return instance; }
	}

	//-------------------------------------------------------------
	public bool Active {
		get { return active; }
		set { active = value; }
	}

	//-------------------------------------------------------------
	public StringBuilder Lines {
		get { return lines; }
	}

	//-------------------------------------------------------------
	public static void InitInstance()
	{
		if (instance == null)
			instance = new ConsoleLog();
	}

	//-------------------------------------------------------------
	public static void Log(string message)
	{
		if (instance == null || instance.active)
			Debug.Log(message);
	}

	//-------------------------------------------------------------
	// Application log callback: keeps every line, with the stack for errors and exceptions.
	public static void HandleLog(string condition, string stacktrace, LogType type)
	{
		if (instance == null)
			return;
		instance.lines.Append(type.ToString()).Append(": ").Append(condition).Append("\n");
		if (type == LogType.Error || type == LogType.Exception)
			instance.lines.Append(stacktrace).Append("\n");
	}

	//-------------------------------------------------------------
	// Opens a mail to support with the kept log as its body.
	public void SendLog()
	{
		Application.OpenURL("mailto:support@studio.example?subject=[Log]&body=" + lines.ToString().ToEscapeURL());
	}
}
