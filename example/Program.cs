using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Lean;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the scene, runs a few frames, then reads one command a line from standard
/// input (see Commands) until "quit" or the end of input. Exits with 1 when a command threw or a
/// script's exception was logged.
/// </summary>
public static class Program
{
	static bool failed;

	public static int Main(string[] args)
	{
		// An exception that a script throws inside a frame is logged, as Unity does, and play goes
		// on; its stack trace goes to standard error and the exit code becomes 1.
		Application.logMessageReceived += (message, stackTrace, type) => {
			if (type == LogType.Exception)
			{
				failed = true;
				Console.Error.WriteLine(stackTrace);
			}
		};

		Commands.Start();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (Commands.IsQuit(line))
				break;
			try
			{
				string output = Commands.Run(line);
				if (!string.IsNullOrEmpty(output))
					Console.WriteLine(output);
			}
			catch (Exception e)
			{
				failed = true;
				Console.Error.WriteLine("command failed: " + line.Trim());
				Console.Error.WriteLine(e);
			}
		}
		Commands.Quit();
		return failed ? 1 : 0;
	}
}

/// <summary>
/// The host's part after the scene is loaded: the commands of the start, each returning what it
/// prints. Tests drive the same code.
///   tap NAME          clicks the active button named NAME (then one frame runs)
///   type NAME TEXT    sets an active InputField's text (onValueChanged), then ends the edit (onEndEdit)
///   touch SECONDS     a finger held on the slime, stirring it in a small circle, while frames run; then lifted
///   wait SECONDS      frames run for that long
///   screen            the active objects under Canvas, indented by depth: texts in quotes, [button],
///                     [input "text"], [slider value], and (alpha a) for a CanvasGroup below 1
///   quit              ends (so does the end of input), after Quit
/// </summary>
public static class Commands
{
	/// <summary>Frames run after the scene loads, before the first command.</summary>
	public const int START_FRAMES = 3;

	/// <summary>Radius in pixels of the circle a touching finger moves on.</summary>
	public const float STIR_RADIUS = 40f;

	/// <summary>Where a finger touches the slime, in screen pixels (the screen's centre).</summary>
	public static Vector2 SlimePoint = new Vector2(Scene.ScreenWidth / 2, Scene.ScreenHeight / 2);

	/// <summary>
	/// The start: the scene loaded, then a few frames run. A fresh process needs no reset; a test
	/// that starts again in the same process first calls
	/// Engine.Reset(typeof(Slimer).Assembly, typeof(Scene).Assembly), as a new play session would.
	/// </summary>
	public static void Start()
	{
		string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		if (!string.IsNullOrEmpty(dataPath))
			Application.persistentDataPath = dataPath;
		Scene.Load();
		Engine.RunFrames(START_FRAMES);
	}

	/// <summary>
	/// What the host does when the app goes away: the scripts get OnApplicationPause(true), and
	/// PlayerPrefs are saved, as Unity saves them at quit.
	/// </summary>
	public static void Quit()
	{
		Engine.Pause(true);
		PlayerPrefs.Save();
	}

	public static bool IsQuit(string line)
	{
		return line.Trim() == "quit";
	}

	public static string Run(string line)
	{
		string trimmed = line.Trim();
		if (trimmed.Length == 0 || trimmed.StartsWith("#"))
			return string.Empty;

		string[] parts = trimmed.Split(new char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
		string command = parts[0];
		string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;

		switch (command)
		{
			case "tap":
				return Tap(rest);
			case "type":
			{
				int space = rest.IndexOf(' ');
				string name = space < 0 ? rest : rest.Substring(0, space);
				string text = space < 0 ? string.Empty : rest.Substring(space + 1);
				return TypeText(name, text);
			}
			case "touch":
				return Touch(Seconds(rest));
			case "wait":
				Engine.Run(Seconds(rest));
				return string.Empty;
			case "screen":
				return Screen();
			default:
				return "unknown command: " + trimmed;
		}
	}

	/// <summary>Clicks the active button named name, if it is interactable; then one frame runs, as a click is part of a frame.</summary>
	public static string Tap(string name)
	{
		Button button = FindActive<Button>(name);
		if (button == null)
			return "no active button " + name;
		if (!button.IsInteractable())
			return "button " + name + " is not interactable";
		button.onClick.Invoke();
		Engine.Frame();
		return string.Empty;
	}

	/// <summary>Types text into the active InputField named name: its text (onValueChanged), then the end of the edit (onEndEdit).</summary>
	public static string TypeText(string name, string text)
	{
		InputField field = FindActive<InputField>(name);
		if (field == null)
			return "no active input field " + name;
		field.text = text;
		field.onEndEdit.Invoke(text);
		Engine.Frame();
		return string.Empty;
	}

	/// <summary>A finger held on the slime for that many seconds, moving in a small circle each frame, then lifted.</summary>
	public static string Touch(float seconds)
	{
		int frames = Engine.FramesFor(seconds);
		LeanFinger finger = LeanTouch.AddFinger(SlimePoint);
		for (int i = 0; i < frames; i++)
		{
			float angle = i * 0.3f;
			finger.ScreenPosition = SlimePoint + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * STIR_RADIUS;
			Engine.Frame();
		}
		LeanTouch.LiftFinger(finger);
		Engine.Frame();
		return string.Empty;
	}

	/// <summary>The active objects under Canvas, one a line, indented by depth: texts in quotes, buttons and input fields marked.</summary>
	public static string Screen()
	{
		StringBuilder sb = new StringBuilder();
		GameObject canvas = GameObject.Find("Canvas");
		if (canvas == null)
			return "no active Canvas";
		foreach (Transform child in canvas.transform)
			Print(child.gameObject, 0, sb);
		return sb.ToString().TrimEnd('\n');
	}

	static void Print(GameObject go, int depth, StringBuilder sb)
	{
		if (!go.activeSelf)
			return;
		sb.Append(' ', depth * 2);
		sb.Append(go.name);

		Button button = go.GetComponent<Button>();
		if (button != null)
			sb.Append(button.IsInteractable() ? " [button]" : " [button, not interactable]");
		InputField field = go.GetComponent<InputField>();
		if (field != null)
			sb.Append(" [input \"" + Escape(field.text) + "\"]");
		Text text = go.GetComponent<Text>();
		if (text != null && !string.IsNullOrEmpty(text.text))
			sb.Append(" \"" + Escape(text.text) + "\"");
		Slider slider = go.GetComponent<Slider>();
		if (slider != null)
			sb.Append(" [slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture) + "]");
		CanvasGroup group = go.GetComponent<CanvasGroup>();
		if (group != null && group.alpha < 0.999f)
			sb.Append(" (alpha " + group.alpha.ToString("0.00", CultureInfo.InvariantCulture) + ")");
		sb.Append('\n');

		foreach (Transform child in go.transform)
			Print(child.gameObject, depth + 1, sb);
	}

	/// <summary>The first active object named name (in creation order) that holds a T.</summary>
	public static T FindActive<T>(string name) where T : Component
	{
		foreach (GameObject go in Engine.AllGameObjects())
		{
			if (go == null || go.name != name || !go.activeInHierarchy)
				continue;
			T component = go.GetComponent<T>();
			if (component != null)
				return component;
		}
		return null;
	}

	static float Seconds(string text)
	{
		float seconds;
		if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
			throw new ArgumentException("not a number of seconds: \"" + text + "\"");
		return seconds;
	}

	static string Escape(string text)
	{
		return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"");
	}
}
