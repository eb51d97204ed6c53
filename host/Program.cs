// The start: stands in for the Unity player. It holds the scene table, loads "Scenes/Home", runs frames at a fixed
// step and reads typed commands (see README "Run"). The game's own code does the rest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class Program
	{
		public const float Step = 1f / 30f;
		public const string FirstScene = "Scenes/Home";

		// Each scene name the code loads -> the prefabs under Resources whose instances the scene holds.
		// A name missing here (a menu or battle level named by the level data) builds its own "Scenes/..." prefab.
		public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
		{
			{ "Scenes/Home", new[] { "Scenes/Home" } },
			{ "Scenes/Menu/City", new[] { "Scenes/Menu/City" } },
			{ "Scenes/Menu/Desert", new[] { "Scenes/Menu/Desert" } },
			{ "Scenes/Menu/Space", new[] { "Scenes/Menu/Space" } },
			{ "Scenes/Menu/Final", new[] { "Scenes/Menu/Final" } },
			{ "Scenes/Battle/City", new[] { "Scenes/Battle/City" } },
			{ "Scenes/Battle/Desert", new[] { "Scenes/Battle/Desert" } },
			{ "Scenes/Battle/Tutorial", new[] { "Scenes/Battle/Tutorial" } },
			{ "Scenes/Battle/Practice", new[] { "Scenes/Battle/Practice" } },
			{ "Scenes/Battle/Tutorial_Skill", new[] { "Scenes/Battle/Practice" } },
			{ "Scenes/Battle/Challenge", new[] { "Scenes/Battle/Challenge" } },
			{ "Scenes/Battle/Continue", new[] { "Scenes/Battle/Continue" } },
			{ "Scenes/Logo_Connect", new[] { "Scenes/Home" } },
		};

		public static int Main(string[] args)
		{
			string save = null, scene = null;
			bool debug = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--save" && i + 1 < args.Length)
				{
					save = args[++i];
				}
				else if (args[i] == "--scene" && i + 1 < args.Length)
				{
					scene = args[++i];
				}
				else if (args[i] == "--debug")
				{
					debug = true;
				}
				else
				{
					Console.Error.WriteLine("usage: Host [--save DIR] [--scene NAME] [--debug]  (commands on standard input)");
					return 2;
				}
			}
			return Run(Console.In, Console.Out, save, Console.Error, scene, debug);
		}

		static void BuildScene(string name)
		{
			string[] prefabs;
			if (!Scenes.TryGetValue(name, out prefabs))
			{
				prefabs = new[] { name };
			}
			foreach (string path in prefabs)
			{
				GameObject prefab = Resources.Load(path, typeof(GameObject)) as GameObject;
				GameObject go = UnityEngine.Object.Instantiate(prefab);
				go.name = prefab.name;
			}
		}

		// Starts the game from "Scenes/Home" (or scene) and plays the commands of input until "quit" or its end.
		// saveDir: the save folder (null: env GAME_SAVE_DIR, else "save" beside the program). log: the game's log (null: stderr).
		// debug: a development build (Debug.isDebugBuild).
		public static int Run(TextReader input, TextWriter output, string saveDir = null, TextWriter log = null, string scene = null, bool debug = false)
		{
			Engine.Reset();
			Input.Clear();
			Engine.LogWriter = log ?? Console.Error;
			Engine.ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
			Engine.SaveDir = saveDir ?? Environment.GetEnvironmentVariable("GAME_SAVE_DIR") ?? Path.Combine(AppContext.BaseDirectory, "save");
			ES2.Folder = null;
			Engine.SceneBuilder = BuildScene;
			Engine.BuildScenes.Clear();
			Engine.BuildScenes.AddRange(Scenes.Keys);
			Engine.DebugBuild = debug;
			Engine.LoadScene(scene ?? FirstScene);
			Engine.Step(Step);

			string line;
			while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				if (line == "quit")
				{
					break;
				}
				string message = Command(line, output);
				if (message != null)
				{
					output.WriteLine(message);
				}
			}
			Engine.Quit();
			output.Flush();
			return 0;
		}

		static float[] Numbers(string[] words, int count)
		{
			if (words.Length != count + 1)
			{
				return null;
			}
			var n = new float[count];
			for (int i = 0; i < count; i++)
			{
				if (!float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i]))
				{
					return null;
				}
			}
			return n;
		}

		// Runs one command; returns a one-line message when it could not be done.
		static string Command(string line, TextWriter output)
		{
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			string rest = line.Substring(w[0].Length).Trim();
			float[] n;
			switch (w[0])
			{
				case "wait":
					if ((n = Numbers(w, 1)) == null || n[0] < 0) return "usage: wait SECONDS";
					Engine.Run(n[0], Step);
					return null;
				case "click":
					return rest.Length == 0 ? "usage: click NAME" : Click(rest);
				case "tap":
					if ((n = Numbers(w, 2)) == null) return "usage: tap X Y";
					Touch(new Vector2(n[0], n[1]), new Vector2(n[0], n[1]), Step, 0);
					return null;
				case "slash":
					if ((n = Numbers(w, 4)) == null) return "usage: slash X1 Y1 X2 Y2";
					Touch(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]), 0f, 5);
					return null;
				case "hold":
					if ((n = Numbers(w, 3)) == null || n[2] < 0) return "usage: hold X Y SECONDS";
					Touch(new Vector2(n[0], n[1]), new Vector2(n[0], n[1]), n[2], 0);
					return null;
				case "key":
					KeyCode key;
					if (w.Length != 2 || !Enum.TryParse(w[1], true, out key) || !Enum.IsDefined(typeof(KeyCode), key) || key == KeyCode.None) return "key: unknown key '" + rest + "'";
					Input.PressKey(key);
					Engine.Step(Step);
					return null;
				case "type":
					return w.Length < 3 ? "usage: type NAME TEXT" : Type(w[1], rest.Substring(w[1].Length).Trim());
				case "screen":
					output.Write(ScreenText());
					return null;
				default:
					return "unknown command: " + line;
			}
		}

		// A finger down at a, held for 'hold' seconds, moved to b over 'moves' frames, lifted at b.
		static void Touch(Vector2 a, Vector2 b, float hold, int moves)
		{
			Input.TouchBegin(0, a);
			Engine.Step(Step);
			if (hold > 0)
			{
				Engine.Run(hold, Step);
			}
			for (int i = 1; i <= moves; i++)
			{
				Input.TouchMove(0, a + (b - a) * (i / (float)moves));
				Engine.Step(Step);
			}
			Input.TouchEnd(0, b);
			Engine.Step(Step);
			Engine.Step(Step);
		}

		// The first active Button or Toggle whose path is name or ends with "/name" (NAME#N: the N-th of such, as rows of a
		// list share one path); its press, then one frame.
		static string Click(string name)
		{
			bool found = false;
			int at = name.LastIndexOf('#'), skip = 0;
			if (at > 0 && int.TryParse(name.Substring(at + 1), out skip) && skip > 0)
			{
				name = name.Substring(0, at);
			}
			skip = Math.Max(skip - 1, 0);
			foreach (KeyValuePair<string, GameObject> o in Active())
			{
				if (!Named(o.Key, name))
				{
					continue;
				}
				Button button = o.Value.GetComponent<Button>();
				Toggle toggle = o.Value.GetComponent<Toggle>();
				if (button == null && toggle == null)
				{
					continue;
				}
				found = true;
				if (skip-- > 0)
				{
					continue;
				}
				if (button != null ? button.Click() : toggle.Click())
				{
					Engine.Step(Step);
					return null;
				}
			}
			return found ? "click: '" + name + "' is not pressable" : "click: no active button '" + name + "'";
		}

		// a path that is name or ends with "/name"
		static bool Named(string path, string name)
		{
			return path == name || path.EndsWith("/" + name, StringComparison.Ordinal);
		}

		// The first active input field (its text) or dropdown (its value, a number) whose path is name or ends with "/name"; then one frame.
		static string Type(string name, string text)
		{
			foreach (KeyValuePair<string, GameObject> o in Active())
			{
				TMP_InputField field = o.Value.GetComponent<TMP_InputField>();
				TMP_Dropdown dropdown = o.Value.GetComponent<TMP_Dropdown>();
				int value;
				if (!Named(o.Key, name) || (field == null && dropdown == null))
				{
					continue;
				}
				if (field != null)
				{
					field.text = text;
				}
				else if (int.TryParse(text, out value))
				{
					dropdown.value = value;
				}
				else
				{
					return "type: a dropdown takes a number";
				}
				Engine.Step(Step);
				return null;
			}
			return "type: no active input field '" + name + "'";
		}

		// Every active object of the scene with its path from its root, parents first, children in order.
		static List<KeyValuePair<string, GameObject>> Active()
		{
			var list = new List<KeyValuePair<string, GameObject>>();
			foreach (GameObject root in Engine.RootGameObjects)
			{
				Walk(root.transform, root.name, list);
			}
			return list;
		}

		static void Walk(Transform t, string path, List<KeyValuePair<string, GameObject>> list)
		{
			if (!t.gameObject.activeSelf)
			{
				return;
			}
			list.Add(new KeyValuePair<string, GameObject>(path, t.gameObject));
			for (int i = 0; i < t.childCount; i++)
			{
				Transform c = t.GetChild(i);
				Walk(c, path + "/" + c.name, list);
			}
		}

		// The active UI: panels as <path>, texts (and input fields, dropdown values) as "path: text", pressable buttons as [path] (toggles add on/off).
		public static string ScreenText()
		{
			var sb = new StringBuilder();
			sb.Append("== ").Append(SceneManager.GetActiveScene().name).Append(" t=")
				.Append(Time.time.ToString("0.00", CultureInfo.InvariantCulture)).Append(" ==\n");
			foreach (KeyValuePair<string, GameObject> o in Active())
			{
				GameObject go = o.Value;
				if (go.name.EndsWith("Panel", StringComparison.Ordinal) || go.GetComponent<CanvasGroup>() != null)
				{
					sb.Append('<').Append(o.Key).Append(">\n");
				}
				foreach (Component c in go.GetComponents<Component>())
				{
					string text = c is TMP_Text tmp && tmp.enabled ? tmp.text : c is Text ui && ui.enabled ? ui.text
						: c is TMP_InputField field ? field.text : c is TMP_Dropdown dropdown ? dropdown.value.ToString() : null;
					if (!string.IsNullOrEmpty(text))
					{
						// rich-text tags are drawn as style, not read: the screen leaves them out
						text = Regex.Replace(text, "</?(color|size|b|i|u)(=[^>]*)?>|<#[0-9A-Fa-f]+>", "");
						sb.Append(o.Key).Append(": ").Append(text.Replace("\r", "").Replace("\n", "\\n")).Append('\n');
					}
				}
				Selectable s = go.GetComponent<Button>() ?? (Selectable)go.GetComponent<Toggle>();
				if (s != null && s.enabled && s.IsInteractable())
				{
					sb.Append('[').Append(o.Key).Append(']');
					if (s is Toggle toggle)
					{
						sb.Append(toggle.isOn ? " on" : " off");
					}
					sb.Append('\n');
				}
			}
			// the battle's living units where a player sees them: "unit PrefId party (x, y) hp CUR/MAX"
			Game.BattleManager battle = Game.GameManager.Instance != null ? Game.GameManager.BattleMgr : null;
			if (battle != null && battle.BattleInited && Camera.main != null)
			{
				foreach (Game.UnitController u in battle.AllUnits)
				{
					if (u == null || u.IsDead || !u.gameObject.activeInHierarchy) continue;
					Vector3 p = Camera.main.WorldToScreenPoint(u.Visual.CenterSlot.position);
					sb.Append("unit ").Append(u.Data.PrefId).Append(battle.Party1.Contains(u) ? " party1 (" : " party2 (")
						.Append(((int)p.x).ToString(CultureInfo.InvariantCulture)).Append(", ").Append(((int)p.y).ToString(CultureInfo.InvariantCulture))
						.Append(") hp ").Append(u.Data.CurHp).Append('/').Append(u.Data.MaxHP).Append('\n');
				}
				// a tutorial's move marker on the ground (UIMoveTarget): "target (x, y)"
				foreach (Game.UIMoveTarget m in UnityEngine.Object.FindObjectsOfType<Game.UIMoveTarget>())
				{
					Vector3 p = Camera.main.WorldToScreenPoint(m.transform.position);
					sb.Append("target (").Append((int)p.x).Append(", ").Append((int)p.y).Append(")\n");
				}
			}
			return sb.ToString();
		}
	}
}
