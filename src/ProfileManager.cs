/*
 * Keeps the player's profile in a singleton whose whole state is cached in PlayerPrefs as JSON.
 * LoadFromCache replaces the singleton with the deserialized copy, so references to the earlier
 * instance stop seeing updates. IsProfileCompleted checks every field except Sex, and GetAge
 * derives a whole-year age from BirthDate.
 */
using System;
using UnityEngine;
using System.Text.RegularExpressions;
using Newtonsoft.Json;


public class ProfileManager
{
  private static ProfileManager instance;
  
  public ProfileManager()
  {
  }

  public static ProfileManager Instance
  {
    get {
      if (instance == null)
      {
        instance = new ProfileManager();
      }
      return instance;
    }
  }

  public bool IsProfileCompleted()
  {
    // Every listed field must be non-empty and Email must match the pattern; Sex is not required.
    return (
      CheckString(LastName) &&
      CheckString(FirstName) &&
      CheckEmail(Email) &&
      CheckString(Address) &&
      CheckString(BirthDate) &&
      CheckString(Country) &&
      CheckString(City) &&
      CheckString(ZipCode) && 
      CheckString(Phone)
    );
  }

  public bool CheckString(String value)
  {
    return (value != null && value != string.Empty);
  }

  public bool CheckEmail(String email)
  {
    if (email == null)
    {
      return false;
    }
    // The pattern needs word characters, dots or hyphens before the @, then one domain label, then
    // one or more dot-led suffixes of at least two word characters. A domain with no dot fails.
    Regex regEx = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
    Match match = regEx.Match(email);
    return match.Success;
  }
  
  public static bool HasCache()
  {
    return PlayerPrefs.GetString("UserProfile", string.Empty) != string.Empty;
  }

  public void SaveInCache()
  {
    // Serializes the public properties, which is what LoadFromCache restores.
    PlayerPrefs.SetString("UserProfile", JsonConvert.SerializeObject(this));
  }

  public static void LoadFromCache()
  {
    string profileStr = PlayerPrefs.GetString("UserProfile", string.Empty);
    if (profileStr != string.Empty)
    {
      // The singleton is swapped for the loaded copy; an empty cache leaves it unchanged.
      instance = JsonConvert.DeserializeObject<ProfileManager>(profileStr);
    }
  }

  public void ClearCache()
  {
    PlayerPrefs.DeleteKey("UserProfile");
  }
  
  
  public string LastName { get; set; }
  public string FirstName { get; set; }
  public string Sex { get; set; }
  public string Email { get; set; }
  public string BirthDate { get; set; }
  public string Address { get; set; }
  public string Country { get; set; }
  public string ZipCode { get; set; }
  public string Phone { get; set; }
  public string City { get; set; }
  
  public void ResetData()
  {
    // DeleteAll clears every PlayerPrefs key, including the profile and the grid cache, so both
    // volumes are set back to 1 afterwards.
    PlayerPrefs.DeleteAll();
    AudioManager.Instance.SoundEffectsVolume = 1f;
    AudioManager.Instance.SoundTrackVolume = 1f;
  }

  /// <summary>
  /// Expects day/month/year. Fewer than three parts, or parts that form no date, give 0, and age
  /// is whole days divided by 365.
  /// </summary>
  public int GetAge()
  {
    if(BirthDate != null) {
    	// split date format 25/06/1966		
			var parts = BirthDate.Split('/');
			if (parts.Length < 3)
			{
				return 0;
			}

			var year = parts[2];
			var month = parts[1];
			var day = parts[0];

			// Adding a char to a string concatenates it, so the parts 03, 11 and 2000 become
			// "2000-11-03" for TryParse.
			var birthDateText = year + '-' + month + '-' + day;
			DateTime dtBirthDate;

			if (!DateTime.TryParse(birthDateText, out dtBirthDate))
			{
				return 0;
			}

			TimeSpan age = DateTime.Now - dtBirthDate;

			// A birth date in the future gives a negative span, which is clamped to 0.
			return Math.Max(age.Days / 365, 0);
		}else{
			return 0;
		}		
  }

}
