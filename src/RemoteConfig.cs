using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Stand-in for the remote-config service, which can't be had here: the values it would serve are
/// key=value lines in the file at path (RemoteConfig.txt beside the program by default).
/// </summary>
public static class RemoteConfig
{
	public static string path = Path.Combine(AppContext.BaseDirectory, "RemoteConfig.txt");
	private static Dictionary<string, float> values = new Dictionary<string, float>();

	public static Task Fetch()
	{
		return Task.Run(() =>
		{
			values = File.ReadLines(path).Where(l => l.Contains('=')).Select(l => l.Split('='))
				.ToDictionary(p => p[0].Trim(), p => float.Parse(p[1], CultureInfo.InvariantCulture));
		});
	}

	// A missing key reads as 0, unless it is required.
	public static float GetDelay(string key, bool required)
	{
		if(values.TryGetValue(key, out var value)) return value;
		if(required) throw new KeyNotFoundException(key);
		return 0;
	}
}
