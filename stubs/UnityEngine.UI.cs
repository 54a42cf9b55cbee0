// Stand-in for Unity's UI and events (part of the Unity host, not rebuilt): only what the game's
// scripts and example/ use. Nothing is drawn; example/ prints these values as the screen.
using System;

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = "";
	}

	public class Image : Component
	{
		float fill = 1;
		public Color color = Color.white;
		public Sprite sprite;

		public float fillAmount
		{
			get { return fill; }
			set { fill = Math.Clamp(value, 0, 1); }
		}
	}

	public class Slider : Component
	{
		float current;

		public float value
		{
			get { return current; }
			set { current = Math.Clamp(value, 0, 1); }
		}
	}

	public class Button : Component
	{
		public bool interactable = true;
		public Events.UnityEvent onClick = new Events.UnityEvent();
	}
}

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		Action calls;

		public void AddListener(Action call)
		{
			calls += call;
		}

		public void RemoveAllListeners()
		{
			calls = null;
		}

		public void Invoke()
		{
			calls?.Invoke();
		}
	}
}
