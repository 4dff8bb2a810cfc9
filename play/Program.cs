// The start: plays Unity's part for the game's scripts in a console. It builds the levels (Levels.cs), runs the
// frame loop, reads typed commands from standard input and prints the open screens as text.
//   play [--data DIR] [--seed N] [--level NAME]
// Commands: show | click NAME | tap NAME | drag NAME NAME | wait SECONDS | quit
// NAME is an object's name or the end of its path (A/B); "#2" after a name picks the second of same-named siblings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Program
{
	/// <summary>Frames run after a command at most, when the game does not go idle (5 s of game time).</summary>
	const int SettleFrames = 250;

	public static int Main(string[] args)
	{
		string data = "playdata";
		string level = Levels.First;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--data": data = args[i + 1]; break;
				case "--seed": Host.Seed(int.Parse(args[i + 1])); break;
				case "--level": level = args[i + 1]; break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		Directory.CreateDirectory(data);
		Host.PersistentDataPath = Path.GetFullPath(data);
		Run(level, Console.In, Console.Out);
		return 0;
	}

	/// <summary>Starts the game in <paramref name="level"/> and runs the commands read from <paramref name="input"/>.</summary>
	public static void Run(string level, TextReader input, TextWriter output)
	{
		Levels.Register();
		Application.LoadLevel(level);
		Settle();
		string line;
		while ((line = input.ReadLine()) != null)
		{
			List<string> words = Split(line);
			if (words.Count == 0)
			{
				continue;
			}
			if (words[0] == "quit")
			{
				break;
			}
			output.Write(Command(words));
			Settle();
		}
	}

	/// <summary>Runs one command; gives what it prints.</summary>
	public static string Command(List<string> words)
	{
		string arg = string.Join(" ", words.Skip(1));
		switch (words[0])
		{
			case "show":
				return Show();
			case "click":
				return Click(arg);
			case "tap":
				GameObject target = FindOne(arg, null, out string error);
				if (target == null)
				{
					return error;
				}
				Press(target, target);
				return string.Empty;
			case "drag":
				if (words.Count != 3)
				{
					return "drag needs two names\n";
				}
				GameObject from = FindOne(words[1], null, out error);
				GameObject to = from == null ? null : FindOne(words[2], null, out error);
				if (to == null)
				{
					return error;
				}
				Press(from, to);
				return string.Empty;
			case "wait":
				if (words.Count != 2 || !float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
				{
					return "wait needs a number of seconds\n";
				}
				for (int i = 0; i < Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i++)
				{
					Host.Frame();
				}
				return string.Empty;
			default:
				return "unknown command " + words[0] + " (show, click, tap, drag, wait, quit)\n";
		}
	}

	/// <summary>Runs frames until the game is idle (no load, delayed destroy or coroutine pending), at least two.</summary>
	static void Settle()
	{
		for (int i = 0; i < SettleFrames && (i < 2 || Host.IsBusy); i++)
		{
			Host.Frame();
		}
	}

	/// <summary>The open screens: each active object under a UI root with its label, button, toggle, progress or sprite.</summary>
	static string Show()
	{
		StringBuilder text = new StringBuilder();
		foreach (GameObject root in Roots().Where(r => r.GetComponent<UIRoot>() != null))
		{
			ShowTree(root.transform, string.Empty, text);
		}
		foreach (KeyValuePair<string, Rect> button in Host.GUIButtons)
		{
			text.Append("[gui] ").Append(button.Key).Append(" [button]\n");
		}
		return text.ToString();
	}

	static void ShowTree(Transform t, string path, StringBuilder text)
	{
		foreach (Transform child in t)
		{
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			string childPath = path + Name(child);
			List<string> parts = new List<string>();
			UILabel label = child.GetComponent<UILabel>();
			if (label != null)
			{
				parts.Add("\"" + label.text + "\"");
			}
			UIButton button = child.GetComponent<UIButton>();
			if (button != null)
			{
				parts.Add(button.isEnabled ? "[button]" : "[button, disabled]");
			}
			UIToggle toggle = child.GetComponent<UIToggle>();
			if (toggle != null)
			{
				parts.Add(toggle.value ? "[x]" : "[ ]");
			}
			UIProgressBar progress = child.GetComponent<UIProgressBar>();
			if (progress != null)
			{
				parts.Add("[" + Mathf.RoundToInt(progress.value * 100) + "%]");
			}
			UISprite sprite = child.GetComponent<UISprite>();
			if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
			{
				parts.Add("<" + sprite.spriteName + ">");
			}
			if (parts.Count > 0)
			{
				text.Append(childPath).Append(' ').Append(string.Join(" ", parts)).Append('\n');
			}
			ShowTree(child, childPath + "/", text);
		}
	}

	/// <summary>Clicks a button or toggle as NGUI's camera does, or a button that OnGUI drew.</summary>
	static string Click(string name)
	{
		foreach (KeyValuePair<string, Rect> gui in Host.GUIButtons)
		{
			if (gui.Key == name)
			{
				Rect rect = gui.Value;
				Host.MousePosition = new Vector2(rect.x + rect.width / 2, Screen.height - rect.y - rect.height / 2);
				Host.Frame();
				Host.SetMouseButton(0, true);
				Host.Frame();
				Host.SetMouseButton(0, false);
				Host.Frame();
				return string.Empty;
			}
		}
		GameObject target = FindOne(name, go => go.GetComponent<UIButton>() != null || go.GetComponent<UIToggle>() != null, out string error);
		if (target == null)
		{
			return error;
		}
		UIButton button = target.GetComponent<UIButton>();
		if (button != null && !button.isEnabled)
		{
			return name + " is disabled\n";
		}
		UIToggle toggle = target.GetComponent<UIToggle>();
		if (toggle != null && !(toggle.value && toggle.group != 0))
		{
			toggle.value = !toggle.value;
		}
		if (button != null)
		{
			EventDelegate.Execute(button.onClick);
		}
		return string.Empty;
	}

	/// <summary>Presses the pointer at one object, moves it to another and lets go there.</summary>
	static void Press(GameObject from, GameObject to)
	{
		Vector3 start = ScreenPoint(from);
		Vector3 end = ScreenPoint(to);
		UICamera.hoveredObject = Receiver(from);
		Host.MousePosition = start;
		Host.Frame();
		Host.SetMouseButton(0, true);
		Host.Frame();
		const int steps = 5;
		for (int i = 1; from != to && i <= steps; i++)
		{
			Host.MousePosition = Vector3.Lerp(start, end, (float)i / steps);
			Host.Frame();
		}
		UICamera.hoveredObject = Receiver(to);
		Host.SetMouseButton(0, false);
		Host.Frame();
		UICamera.hoveredObject = null;
	}

	/// <summary>The object NGUI's camera reports under the pointer: the nearest one with a collider, none for the world.</summary>
	static GameObject Receiver(GameObject target)
	{
		if (target.GetComponentInParent<UIRoot>() == null)
		{
			return null;
		}
		Collider collider = target.GetComponentInParent<Collider>();
		return collider != null ? collider.gameObject : target;
	}

	static Vector3 ScreenPoint(GameObject target)
	{
		Camera camera = target.GetComponentInParent<UIRoot>() != null ? UICamera.currentCamera : Camera.main;
		return camera.WorldToScreenPoint(target.transform.position);
	}

	/// <summary>The one active object whose path ends with <paramref name="name"/>; else an error line.</summary>
	static GameObject FindOne(string name, Func<GameObject, bool> filter, out string error)
	{
		List<KeyValuePair<string, GameObject>> found = new List<KeyValuePair<string, GameObject>>();
		foreach (GameObject root in Roots())
		{
			Collect(root.transform, Name(root.transform), name, filter, found);
		}
		error = found.Count == 0 ? "no " + (filter != null ? "button or toggle " : string.Empty) + "named " + name + "\n"
			: found.Count > 1 ? name + " is ambiguous: " + string.Join(", ", found.Select(f => f.Key)) + "\n" : null;
		return found.Count == 1 ? found[0].Value : null;
	}

	static void Collect(Transform t, string path, string name, Func<GameObject, bool> filter, List<KeyValuePair<string, GameObject>> found)
	{
		if (!t.gameObject.activeSelf)
		{
			return;
		}
		if ((path == name || path.EndsWith("/" + name) || Strip(path).EndsWith("/" + name) || t.name == name) && (filter == null || filter(t.gameObject)))
		{
			found.Add(new KeyValuePair<string, GameObject>(path, t.gameObject));
		}
		foreach (Transform child in t)
		{
			Collect(child, path + "/" + Name(child), name, filter, found);
		}
	}

	/// <summary>The path without the "#k" marks of same-named siblings.</summary>
	static string Strip(string path)
	{
		return System.Text.RegularExpressions.Regex.Replace(path, "#[0-9]+", string.Empty);
	}

	/// <summary>An object's name, with "#k" when k-1 earlier siblings have the same name.</summary>
	static string Name(Transform t)
	{
		if (t.parent == null)
		{
			return t.name;
		}
		int same = 0, index = 0;
		foreach (Transform sibling in t.parent)
		{
			if (sibling.name == t.name && sibling.gameObject.activeSelf)
			{
				same++;
				if (sibling == t)
				{
					index = same;
				}
			}
		}
		return same > 1 ? t.name + "#" + index : t.name;
	}

	static IEnumerable<GameObject> Roots()
	{
		return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
	}

	static List<string> Split(string line)
	{
		List<string> words = new List<string>();
		foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(line, "\"([^\"]*)\"|(\\S+)"))
		{
			words.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
		}
		return words;
	}
}
