/*
 * Loads player names from the "name" text resource, one per line with blank lines dropped, and
 * returns a random one.
 */
using UnityEngine;
using System;

public class RandomNameGenerater
{
	static string[] names;
	static System.Random nameRandom;

	public RandomNameGenerater ()
	{
		LoadPlayerNameText ();
	}

	public static void LoadPlayerNameText ()
	{
		TextAsset textAsset = (TextAsset) Resources.Load ("name", typeof(TextAsset));
		if (textAsset.text != null && textAsset.text.Length > 0) {
			string content = textAsset.text;
			names = content.Split (new string[]{ "\n" }, StringSplitOptions.RemoveEmptyEntries);
		}

		if (names != null && names.Length > 0) {
			nameRandom = new System.Random ();
		}
	}

	/// <summary>
	/// Returns an empty string until names have loaded, because nameRandom is created only when at
	/// least one name exists.
	/// </summary>
	public string GetRandomName ()
	{
		int nameIndex = -1;
		if (nameRandom != null) {
			nameIndex = nameRandom.Next (0, names.Length);
		}

		string randomName = string.Empty;

		if (nameIndex >= 0) {
			randomName = names [nameIndex];
		}
		return randomName;
	}
}
