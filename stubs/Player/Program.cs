// Stands in for the Unity player: builds the game's scene (a GameObject "Main" holding Main, IAP and
// FacebookManager, as the scene file does), runs the frames and feeds taps, drags, keys and typed text
// read from standard input, one command a line. After each command it prints the prompt line ">".
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Program
{
	// The scene as Unity keeps it: the GameObject "Main" and the names of the scripts it holds.
	static readonly string[] scripts = { "Main", "IAP", "FacebookManager" };

	//-------------------------------------------------------------
	public static int Main(string[] args)
	{
		GameObject main = new GameObject("Main");
		foreach (string script in scripts)
			main.AddComponent(Assembly.Load("Assembly-CSharp").GetType(script, true));
		EngineLoop.Step();
		System.Console.WriteLine(">");

		string line;
		while (!EngineLoop.QuitRequested && (line = System.Console.ReadLine()) != null)
		{
			try
			{
				if (!Run(line.Trim())) break;
			}
			catch (Exception e)
			{
				System.Console.WriteLine("error: " + e.Message);
			}
			System.Console.WriteLine(">");
		}
		return 0;
	}

	//-------------------------------------------------------------
	static bool Run(string line)
	{
		string[] parts = line.Split(' ', 2);
		string arg = parts.Length > 1 ? parts[1] : string.Empty;
		float[] numbers = Array.ConvertAll(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries), s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0.0f);
		switch (parts[0])
		{
		case "":
			break;
		case "tap":
			Touch(new Vector2(numbers[0], numbers[1]), TouchPhase.Began);
			Touch(new Vector2(numbers[0], numbers[1]), TouchPhase.Ended);
			break;
		case "drag":
			Touch(new Vector2(numbers[0], numbers[1]), TouchPhase.Began);
			for (int i = 1; i <= 5; i++)
				Touch(Vector2.Lerp(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[2], numbers[3]), i / 5.0f), TouchPhase.Moved);
			Touch(new Vector2(numbers[2], numbers[3]), TouchPhase.Ended);
			break;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
			EngineLoop.Step();
			break;
		case "type":
			Input.TypeText(arg);
			EngineLoop.Step();
			break;
		case "wait":
			for (int i = 0; i < (numbers.Length > 0 ? (int)numbers[0] : 1) && !EngineLoop.QuitRequested; i++) EngineLoop.Step();
			break;
		case "screen":
			foreach (string s in Futile.DescribeStage()) System.Console.WriteLine(s);
			break;
		case "quit":
			return false;
		default:
			System.Console.WriteLine("unknown command: " + parts[0]);
			break;
		}
		return true;
	}

	//-------------------------------------------------------------
	static void Touch(Vector2 pos, TouchPhase phase)
	{
		Futile.touchManager.QueueTouch(pos, phase);
		EngineLoop.Step();
	}
}
