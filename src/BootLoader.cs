using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fetches the remote config when the menu loads and tells the menu once it is in.
/// </summary>
public class BootLoader : MonoBehaviour
{
	private static BootLoader _instance;
	public static BootLoader Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<BootLoader>();
			}
			return _instance;
		}
	}

	public bool IsLoaded { get; private set; }
	public UnityEvent OnLoaded = new UnityEvent();
	private Task fetch;

	void Awake ()
	{
		fetch = RemoteConfig.Fetch();
	}

	void Update ()
	{
		if(!IsLoaded && fetch.IsCompleted)
		{
			IsLoaded = true;
			OnLoaded.Invoke();
		}
	}
}
