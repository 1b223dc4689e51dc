// The host's (Unity player's) part: builds the scene that LoadLevel asks for, runs frames and reads
// one line at a time from stdin, each standing for what a user or the native app does; after each
// line it prints what is on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
	/// <summary>The scenes of this project, by level name.</summary>
	static Dictionary<string, Action> Scenes = new Dictionary<string, Action> {
		{ "Story", StoryScene.Build },
		{ "ExtraSelect", ExtraSelectScene.Build },
		{ "FullWebView", FullWebViewScene.Build },
		{ "UniWebViewDemo", UniWebViewDemoScene.Build },
	};

	/// <summary>Frames run after a line: until the screen stays the same this long, at most MaxFrames.</summary>
	const int IdleFrames = 45;
	const int MaxFrames = 300;

	static string _Scene;

	public static void Main(string[] args)
	{
		EngineHost.EchoLog = false;
		BillingService.Register();
		RemarketingService.Register();
		EngineHost.LevelRequested += OnLevelRequested;
		Console.WriteLine("commands: send <object> <method> [arg] | click <label> | frames <n> | load <scene> | quit");

		string line;
		while ((line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) {
				continue;
			}
			Console.WriteLine("> " + line);
			string[] words = line.Split(new[] { ' ' }, 2);
			string rest = words.Length > 1 ? words[1].Trim() : "";
			int frames = -1;
			switch (words[0]) {
			case "send":
				Send(rest);
				break;
			case "click":
				EngineHost.Click(rest);
				break;
			case "frames":
				if (!int.TryParse(rest, out frames)) {
					Console.WriteLine("frames <n>");
					continue;
				}
				break;
			case "load":
				Application.LoadLevel(rest);
				break;
			case "quit":
				return;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				continue;
			}
			Run(frames);
			Print();
			if (EngineHost.QuitRequested) {
				Console.WriteLine("application quit");
				return;
			}
		}
	}

	/// <summary>A scene of this project is built (additive or not); any other is only named.</summary>
	static void OnLevelRequested(string name, bool additive)
	{
		Action build;
		if (!Scenes.TryGetValue(name, out build)) {
			Console.WriteLine("scene " + name + " is not in this project");
			if (!additive) {
				_Scene = null;
			}
			return;
		}
		build();
		_Scene = name;
	}

	/// <summary>GameObject.Find(object).SendMessage(method[, arg]): the rest of the line is the arg, as a string.</summary>
	static void Send(string rest)
	{
		string[] words = rest.Split(new[] { ' ' }, 3);
		if (words.Length < 2) {
			Console.WriteLine("send <object> <method> [arg]");
			return;
		}
		GameObject target = GameObject.Find(words[0]);
		if (target == null) {
			Console.WriteLine("no active object " + words[0]);
			return;
		}
		if (words.Length > 2) {
			target.SendMessage(words[1], words[2]);
		} else {
			target.SendMessage(words[1]);
		}
	}

	/// <summary>n frames, or (n &lt; 0) until the screen has stayed the same for IdleFrames.</summary>
	static void Run(int n)
	{
		if (n >= 0) {
			EngineHost.Frames(n);
			return;
		}
		string last = null;
		int same = 0;
		for (int i = 0; i < MaxFrames && same < IdleFrames; i++) {
			EngineHost.Step();
			string now = string.Join("\n", Describe());
			same = now == last ? same + 1 : 0;
			last = now;
		}
	}

	static void Print()
	{
		Console.WriteLine("-- frame " + Time.frameCount + ", t=" + Time.time.ToString("0.0") + "s");
		foreach (string line in Describe()) {
			Console.WriteLine("  " + line);
		}
		// Each distinct error once, its first line only.
		foreach (var error in EngineHost.LogLines.Where(l => l.StartsWith("Error: ")).Select(l => l.Split('\n')[0].TrimEnd()).GroupBy(l => l)) {
			Console.WriteLine("  log     : " + error.Key + (error.Count() > 1 ? " (x" + error.Count() + ")" : ""));
		}
		EngineHost.LogLines.Clear();
	}

	/// <summary>The common part (level, IMGUI, web views, opened URLs), then the scene's own Describe.</summary>
	static IEnumerable<string> Describe()
	{
		List<string> lines = new List<string>();
		lines.Add("level   : " + (EngineHost.RequestedLevel ?? "-") + (_Scene != null && _Scene != EngineHost.RequestedLevel ? " (built: " + _Scene + ")" : ""));
		// IMGUI: windows, buttons and fields (error dialog, debug window), and labels inside a window.
		bool window = EngineHost.GuiRecord.Any(r => r.StartsWith("Window:"));
		List<string> gui = EngineHost.GuiRecord
			.Where(r => r.StartsWith("Window:") || r.StartsWith("TextField:") || (r.StartsWith("Button:") && r != "Button: ") || (window && r.StartsWith("Label:")))
			.Distinct().ToList();
		if (gui.Count > 0) {
			lines.Add("gui     : " + string.Join(" | ", gui).Replace("\n", " / "));
		}
		foreach (GameObject go in EngineHost.Objects) {
			UniWebView view = go.GetComponent<UniWebView>();
			if (view != null && view.LoadedUrl != null) {
				lines.Add("webview : " + go.name + " " + view.LoadedUrl + (view.IsShown ? " (shown)" : " (hidden)"));
			}
		}
		if (EngineHost.OpenedUrls.Count > 0) {
			lines.Add("urls    : " + string.Join(", ", EngineHost.OpenedUrls));
		}
		Action build;
		if (_Scene != null && Scenes.TryGetValue(_Scene, out build)) {
			MethodInfo describe = build.Method.DeclaringType.GetMethod("Describe", BindingFlags.Public | BindingFlags.Static);
			try {
				if (describe != null) {
					lines.AddRange((IEnumerable<string>)describe.Invoke(null, null));
				}
			} catch (TargetInvocationException e) {
				lines.Add("describe: " + e.InnerException.Message);
			}
		}
		return lines;
	}
}
