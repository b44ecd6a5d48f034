/*
 * Keeps the player's identity in PlayerPrefs: HandleLogin stores the user id and token from the
 * login reply and saves them at once, so they survive a restart. LastDraw scans GridManager's
 * loaded history for the newest past draw with a full result.
 */
using System;
using UnityEngine;

namespace Calvovo.Managers
{
  public class UserManager
  {
    private static UserManager instance;

    private const string USER_ID_KEY = "UserID";
    private const string AUTH_TOKEN_KEY = "AuthToken";

    public UserManager()
    {
    }

    public static UserManager Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new UserManager();
        }
        return instance;
      }
    }

    /// <summary>
    /// 0 means no user: ApiManager.Login then asks the server.
    /// </summary>
    public int UserID
    {
      get
      {
        // Defaults to 0 when nothing is stored, which is the same value for which the setter
        // removes the key.
        return PlayerPrefs.GetInt(USER_ID_KEY, 0);
      }
      set
      {
        if (value == 0)
        {
          PlayerPrefs.DeleteKey(USER_ID_KEY);
        }
        else
        {
          PlayerPrefs.SetInt(USER_ID_KEY, value);
        }
      }
    }

    public string AuthToken
    {
      get
      {
        string token = PlayerPrefs.GetString(AUTH_TOKEN_KEY, string.Empty);
        // An empty token and a missing token both read as null.
        return (token == string.Empty) ? null : token;
      }
      set
      {
        if (string.IsNullOrEmpty(value))
        {
          PlayerPrefs.DeleteKey(AUTH_TOKEN_KEY);
        }
        else
        {
          PlayerPrefs.SetString(AUTH_TOKEN_KEY, value);
        }
      }
    }

    /// <summary>
    /// The newest past draw of the loaded history whose full result (7 spheres) is known.
    /// </summary>
    public Draw LastDraw
    {
      get
      {
        Draw last = null;
        if (GridManager.Instance.History != null)
        {
          foreach (var d in GridManager.Instance.History)
          {
            // Keeps the draw with the highest Id, so the order of the history does not matter;
            // with no history or no match the result is null.
            if (!d.IsOpened && d.Grid != null && d.Grid.Count() == 7 && (last == null || d.Id > last.Id))
            {
              last = d;
            }
          }
        }
        return last;
      }
    }

    public void HandleLogin(string jsonData)
    {
      var def = new { userId = 0, token = string.Empty };
      try
      {
        var response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(jsonData, def);
        // A reply without userId deserializes to 0, which removes the stored id.
        UserID = response.userId;
        AuthToken = response.token;
        // Written to disk now rather than at quit, so a crash does not lose the login.
        PlayerPrefs.Save();
      }
      catch (Exception ex)
      {
        Debug.LogError("UserManager - HandleLogin() unreadable login reply: " + ex.Message);
        return;
      }
      Debug.Log("UserManager - HandleLogin() UserID=" + UserID);
    }
  }
}
