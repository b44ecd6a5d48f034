/*
 * Loads the French texts on the first use of Instance. Load can switch the language later by
 * replacing the whole table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace SynoRel
{
	/// <summary>
	/// Texts of one language, read from the Localization folder of Resources as a flat JSON object
	/// of key to text. An unknown key comes back as itself.
	/// </summary>
	public class LocalizeManager
	{
		private const string DEFAULT_LANGUAGE = "fr";

		private static LocalizeManager instance;

		private Dictionary<string, string> texts = new Dictionary<string, string>();

		public static LocalizeManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LocalizeManager();
					instance.Load(DEFAULT_LANGUAGE);
				}
				return instance;
			}
		}

		public void Load(string language)
		{
			// The table is emptied first, so a missing or unreadable file leaves no texts and
			// every key comes back as itself, rather than falling back to the previous language.
			texts = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>("Localization/" + language);
			if (asset == null)
			{
				Debug.LogWarning("LocalizeManager - Load() no localization file for " + language);
				return;
			}
			try
			{
				Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
				// A file holding the JSON literal null deserializes to null, and the empty table
				// is kept.
				if (data != null)
				{
					texts = data;
				}
			}
			catch (Exception ex)
			{
				// Values that are nested objects or arrays cannot become strings and throw, which
				// lands here.
				Debug.LogWarning("LocalizeManager - Load() unreadable localization file for " + language + ": " + ex.Message);
			}
			Debug.Log("LocalizeManager - Load() language=" + language + " keys=" + texts.Count);
		}

		public bool Contains(string key)
		{
			// The null check is needed because Dictionary throws on a null key. Localize likewise
			// returns null for a null key.
			return key != null && texts.ContainsKey(key);
		}

		public string Localize(string key)
		{
			string text;
			if (key != null && texts.TryGetValue(key, out text))
			{
				return text;
			}
			return key;
		}
	}
}
