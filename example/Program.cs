// The start: does Unity's part as shared/SCENES.md says. It loads scene 0, runs a frame and prints
// the screen, then takes one typed line at a time: `wait S`, `key K` or a button's name.
using System.Globalization;
using System.Text;
using Unity.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Example
{
	public static void Main()
	{
		Start();
		Console.Write(Screen());
		string line;
		while((line = Console.ReadLine()) != null)
		{
			Console.Write(Type(line) + Screen());
		}
	}

	public static void Start()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Host.scenes = new Action[] { Scenes.Menu, Scenes.Race };
		Host.Load(0);
		Host.Frame();
	}

	// Carries out one typed line; what it returns is a line to show, or nothing.
	public static string Type(string line)
	{
		var scene = SceneManager.GetActiveScene();
		var said = Act(line.Trim());
		// A scene that has just loaded shows after its first frame.
		if(SceneManager.GetActiveScene() != scene) Host.Frame();
		return said;
	}

	static string Act(string line)
	{
		var words = line.Split(' ');
		if(words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out var seconds))
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for(int i = 1; i <= Math.Round(seconds * 60); i++)
			{
				Host.Frame();
				// Frames keep to real time.
				while(clock.Elapsed.TotalSeconds < i / 60.0) Thread.Sleep(1);
			}
			return "";
		}
		if(words.Length == 2 && words[0] == "key")
		{
			if(!Enum.TryParse(words[1], out KeyCode key)) return "no key " + words[1] + "\n";
			Input.keyDown = key;
			Host.Frame();
			return "";
		}
		var button = Host.Active().Where(o => o.name == line).Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null);
		if(button == null) return "no button " + line + "\n";
		if(!button.interactable) return line + " is off\n";
		button.onClick.Invoke();
		Host.Frame();
		return "";
	}

	public static string Screen()
	{
		var screen = new StringBuilder($"== scene {SceneManager.GetActiveScene().buildIndex} ==\n");
		foreach(var o in Host.Active())
		{
			var components = o.GetComponents<Component>();
			if(components.Length == 1 && !o.Children().Any()) screen.Append(o.name + "\n");
			foreach(var component in components)
			{
				screen.Append(component switch
				{
					Text t => $"{o.name}: {t.text}\n",
					Slider s => $"{o.name}: {s.value:F2}\n",
					Image i => $"{o.name}: {i.fillAmount:F3} {i.color}\n",
					Button b => $"[{o.name}]{(b.interactable ? "" : " off")}\n",
					_ => ""
				});
			}
		}
		return screen.ToString();
	}
}
