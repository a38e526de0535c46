using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the player as a person does: one process, its commands on standard input, its output read back.
public class GamePlayer : IDisposable
{
	public string DataDir { get; }
	public List<string> Output { get; } = new List<string>();
	Process process;

	//-------------------------------------------------------------
	public GamePlayer(string dataDir = null, params (string, string)[] env)
	{
		DataDir = dataDir ?? Directory.CreateTempSubdirectory("game").FullName;
		ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		info.Environment["GAME_DATA_DIR"] = DataDir;
		foreach ((string k, string v) in env) info.Environment[k] = v;
		process = Process.Start(info);
		ReadToPrompt();
	}

	//-------------------------------------------------------------
	// A fresh data folder holding one prepared file (the profile, PlayerPrefs.json...).
	public static string DataWith(string file, string text)
	{
		string dir = Directory.CreateTempSubdirectory("game").FullName;
		File.WriteAllText(Path.Combine(dir, file), text);
		return dir;
	}

	//-------------------------------------------------------------
	List<string> ReadToPrompt()
	{
		List<string> lines = new List<string>();
		string line;
		while ((line = process.StandardOutput.ReadLine()) != null && line != ">") lines.Add(line);
		Output.AddRange(lines);
		return lines;
	}

	//-------------------------------------------------------------
	public List<string> Send(string command)
	{
		process.StandardInput.WriteLine(command);
		process.StandardInput.Flush();
		return ReadToPrompt();
	}

	//-------------------------------------------------------------
	public List<string> Screen() { return Send("screen"); }

	public bool Shows(string text) { return Screen().Any(l => l.Contains("\"" + text + "\"")); }

	//-------------------------------------------------------------
	// Taps the visible node whose element name or text is exactly this one (the front-most if several).
	public void Tap(string text, int frames = 5)
	{
		string line = Screen().LastOrDefault(l => l.Contains("\"" + text + "\""));
		Assert.True(line != null, "not on screen: " + text);
		Match m = Regex.Match(line, @"x=(\S+) y=(\S+)");
		Send("tap " + m.Groups[1].Value + " " + m.Groups[2].Value);
		Send("wait " + frames);
	}

	//-------------------------------------------------------------
	// Taps the centre of map tile (x, y) of a map page (tiles of 48 at the origin).
	public void TapTile(int x, int y, int frames = 5)
	{
		Send("tap " + (x * 48 + 24) + " " + (y * 48 + 24));
		Send("wait " + frames);
	}

	//-------------------------------------------------------------
	public bool Logged(string text) { return Output.Any(l => l.Contains(text)); }

	//-------------------------------------------------------------
	public void Dispose()
	{
		if (!process.HasExited)
		{
			try { process.StandardInput.WriteLine("quit"); process.StandardInput.Close(); } catch (IOException) { }
			if (!process.WaitForExit(5000)) process.Kill();
		}
		process.Dispose();
	}
}
