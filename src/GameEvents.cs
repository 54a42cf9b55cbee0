using System;
using Unity.Linq;
using UnityEngine;

/// <summary>
/// The cheat panel on the Cheats root object of each scene: its buttons raise the events that the
/// managers listen to.
/// </summary>
public class GameEvents : MonoBehaviour
{
	public static event Action OnWinLevel;
	public static event Action<int> OnAddMoney;
	public static event Action OnClearPrefs;

	// Shows or hides the panel's buttons, the children of this object.
	public void TogglePanel()
	{
		gameObject.Children().ForEach(x => x.SetActive(!x.activeSelf));
	}

	public void AddMoney(int value)
	{
		OnAddMoney?.Invoke(value);
	}

	public void WinLevel()
	{
		OnWinLevel?.Invoke();
	}

	// Deletes the save; the menu then reloads empty.
	public void ClearPrefs()
	{
		PlayerPrefs.DeleteAll();
		OnClearPrefs?.Invoke();
	}
}
