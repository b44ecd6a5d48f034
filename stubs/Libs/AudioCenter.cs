// Stand-in for the AudioCenter native audio plugin, plain: plays nothing, logs and keeps the names of the sounds played.
using System.Collections.Generic;
using UnityEngine;

public static class AudioCenter
{
	public static readonly List<string> Played = new List<string>();
	private static readonly List<string> sounds = new List<string>();

	public static int loadSound(string name)
	{
		if (!sounds.Contains(name))
			sounds.Add(name);
		return sounds.IndexOf(name) + 1;
	}

	public static void playSound(int id)
	{
		if (id < 1 || id > sounds.Count)
			return;
		string name = sounds[id - 1];
		Debug.Log ("AudioCenter - playSound() " + name);
		Played.Add(name);
	}
}
