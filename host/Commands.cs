using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace JS5Host
{
	/// <summary>
	/// The typed commands of the host, one a line: they feed input, run frames and print the
	/// screen.
	/// </summary>
	public static class Commands
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>
		/// Runs the commands until the input ends or the program quits, writing their output.
		/// </summary>
		public static void Run(TextReader input, TextWriter output)
		{
			string line;
			while (!EngineLoop.HasQuit && (line = input.ReadLine()) != null) {
				output.Write(Run(line));
				output.Flush();
			}
		}

		/// <summary>
		/// Runs one command and returns what it prints.
		/// </summary>
		public static string Run(string line)
		{
			string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a[0].StartsWith("#")) { return ""; }
			string rest = line.Trim().Substring(a[0].Length).Trim();
			try {
				switch (a[0]) {
					case "wait": EngineLoop.Run(F(a[1])); return "";
					case "press": Input.SetKey(Key(a[1]), true); EngineLoop.Step(); Input.SetKey(Key(a[1]), false); EngineLoop.Step(); return "";
					case "hold": Input.SetKey(Key(a[1]), true); return "";
					case "release": Input.SetKey(Key(a[1]), false); return "";
					case "mouse": Input.SetMouseButton(Array.IndexOf(new[] { "left", "right", "middle" }, a[1]), a[2] == "down"); return "";
					case "wheel": Input.SetAxis("Mouse ScrollWheel", F(a[1])); EngineLoop.Step(); return "";
					case "look": Input.SetAxis("Mouse X", F(a[1])); Input.SetAxis("Mouse Y", F(a[2])); EngineLoop.Step(); return "";
					case "click": Button button = Ui<Button>(a[1]); return Event(() => button.onClick.Invoke());
					case "slide": Slider slider = Ui<Slider>(a[1]); float v = F(a[2]); return Event(() => slider.value = v);
					case "toggle": Toggle toggle = Ui<Toggle>(a[1]); return Event(() => toggle.isOn = a[2] == "on");
					case "select": Dropdown drop = Ui<Dropdown>(a[1]); int i = int.Parse(a[2], Inv); return Event(() => drop.value = i);
					case "type": InputField field = Focused(); return Event(() => field.text = rest);
					case "show": return Show();
					case "inspect": return Inspect(a[1], a.Length > 2 ? a[2] : null);
					case "sound": AudioSource.PrintSounds = a[1] == "on"; return "";
					case "seed": UnityEngine.Random.InitState(int.Parse(a[1], Inv)); return "";
					case "quit": return Quit();
				}
				return "unknown command: " + line + "\n";
			} catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is InvalidOperationException) {
				return "bad command: " + line + " (" + e.Message + ")\n";
			}
		}

		static float F(string s) { return float.Parse(s, Inv); }

		/// <summary>
		/// Runs a UI event; an exception in a callback is logged, as the event system does.
		/// </summary>
		static string Event(Action action)
		{
			try { action(); } catch (Exception e) { Debug.LogException(e); }
			return "";
		}

		static KeyCode Key(string name)
		{
			if (name.Length == 1 && char.IsDigit(name[0])) { name = "Alpha" + name; }
			return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}

		/// <summary>
		/// A shown UI control by its object's name; hidden ones cannot be used, as on screen.
		/// </summary>
		static T Ui<T>(string name) where T : Component
		{
			GameObject go = EngineLoop.SceneObjects.FirstOrDefault(g => g.name == name && g.GetComponent<T>() != null && g.activeInHierarchy);
			if (go == null) { throw new InvalidOperationException("no shown " + typeof(T).Name + " named " + name); }
			return go.GetComponent<T>();
		}

		static InputField Focused()
		{
			InputField[] fields = EngineLoop.SceneObjects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<InputField>()).Where(f => f != null).ToArray();
			InputField field = fields.FirstOrDefault(f => f.isFocused) ?? fields.FirstOrDefault();
			if (field == null) { throw new InvalidOperationException("no input field shown"); }
			return field;
		}

		/// <summary>
		/// Asks the window to close and runs frames until the game lets it (at most 10 s).
		/// </summary>
		static string Quit()
		{
			EngineLoop.RequestQuit();
			for (int i = 0; i < 600 && !EngineLoop.HasQuit; i++) { EngineLoop.Step(); }
			return EngineLoop.HasQuit ? "" : "the game did not quit\n";
		}

		static string V(Vector3 v)
		{
			return string.Format(Inv, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
		}

		static string State(GameObject go)
		{
			Animator anim = go.GetComponent<Animator>();
			if (anim == null) { return "-"; }
			AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
			return Prefabs.StateNames.FirstOrDefault(info.IsName) ?? "-";
		}

		/// <summary>
		/// The screen: the UI texts shown, the arrow cursor, the name labels, and the creatures and
		/// objects with their positions and animator states.
		/// </summary>
		public static string Show()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat(Inv, "[time {0:0.00}]\n", Time.time);
			foreach (GameObject go in EngineLoop.SceneObjects) {
				if (!go.activeInHierarchy) { continue; }
				Text t = go.GetComponent<Text>();
				if (t != null && t.text != "" && t.color.a > 0f && !OffScreen(go)) {
					string name = go.name == "Text" || go.name == "Label" ? go.transform.parent.name : go.name;
					sb.Append("[text] " + name + ": " + t.text.Replace("\n", " / ") + "\n");
				}
				if (go.GetComponent<ArrowCursor>() != null && go.GetComponentsInChildren<Renderer>().Any(r => r.enabled)) {
					sb.Append("[arrow] " + V(go.transform.position) + "\n");
				}
				TextMesh label = go.GetComponent<TextMesh>();
				if (label != null && label.text != "" && go.GetComponent<Renderer>().enabled) {
					sb.Append("[label] " + label.text + " " + V(go.transform.position) + "\n");
				}
			}
			foreach (GameObject go in EngineLoop.SceneObjects) {
				js5Root root = go.GetComponent<js5Root>();
				if (root != null && go.activeInHierarchy) {
					sb.Append("[JS " + root._Live.JSID + "] " + go.name + " " + V(go.transform.position) + " " + State(go) + "\n");
				}
			}
			foreach (string tag in new[] { "FOOD", "KONPEITO", "UNKO", "TOY", "JSBOX" }) {
				foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag)) {
					Transform parent = go.transform.parent;
					sb.Append("[" + tag + "] " + go.name + " " + V(go.transform.position) + " " + State(go) + (parent != null ? " in " + parent.name : "") + "\n");
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The info panel slides up out of the screen when it is not showing a message.
		/// </summary>
		static bool OffScreen(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent) {
				if (t.name == "InfoPanel") { return ((RectTransform)t).anchoredPosition.y >= 40f; }
			}
			return false;
		}

		/// <summary>
		/// Each scene object of that name with its components' serialized fields as JsonUtility
		/// writes them (only the named component type if given).
		/// </summary>
		public static string Inspect(string name, string component = null)
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject go in EngineLoop.SceneObjects.Where(g => g.name == name)) {
				sb.Append("== " + go.name + " " + V(go.transform.position) + (go.activeInHierarchy ? "" : " (inactive)") + "\n");
				foreach (Component c in go.GetComponents<Component>()) {
					if (c is Transform || (component != null && c.GetType().Name != component)) { continue; }
					string json;
					try { json = JsonUtility.ToJson(c); } catch (Exception e) { json = "(" + e.Message + ")"; }
					sb.Append("  " + c.GetType().Name + ": " + json + "\n");
				}
			}
			return sb.Length > 0 ? sb.ToString() : "no object named " + name + "\n";
		}
	}
}
