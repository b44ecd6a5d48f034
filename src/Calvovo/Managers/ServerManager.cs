/*
 * Holds the current draw as the server describes it. HandleGameData parses a /boot body into the
 * draw id, draw time, formatted jackpot, grid limits and rank-sorted prizes. It also stores the
 * raw body in PlayerPrefs, so IsGameDataValid can tell on the next start whether that body still
 * describes a future draw. HandleWinners fills the winners list the same way. A change of draw
 * resets GridManager's loaded grids and the winners, and ClearGameData drops both the stored body
 * and GridManager's cache. HandleLogMessage keeps a rolling log and hands each error to
 * ApiManager.SendLogs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Calvovo.Managers
{
  public class ServerManager
  {
    private static ServerManager instance;

    private const string GAME_DATA_KEY = "GameData";
    private const int MAX_LOG_LINES = 50;

    private static CultureInfo french = new CultureInfo("fr-FR");

    /// <summary>
    /// The newest log lines, at most MAX_LOG_LINES; HandleLogMessage locks on the queue itself
    /// while writing to it.
    /// </summary>
    public Queue<string> logQueue = new Queue<string>();
    private bool sendingLogs;

    private int nbNoAdGrids;

    public ServerManager()
    {
      Prizes = new List<Prize>();
      AllWinners = null;
    }

    public static ServerManager Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new ServerManager();
        }
        return instance;
      }
    }

    public int DrawId { get; private set; }

    public DateTime DrawTime { get; private set; }

    public List<Prize> Prizes { get; private set; }

    public int NbMaxGrids { get; private set; }

    public int NbPlayedGrids { get; set; }

    public int NbNoAdGrids
    {
      get
      {
        return nbNoAdGrids;
      }
      set
      {
        // The cached /boot body still holds the old count, so the next GetGameData asks the server.
        if (value != nbNoAdGrids)
        {
          GameData = null;
        }
        nbNoAdGrids = value;
      }
    }

    public List<Winner> AllWinners { get; private set; }

    public string JackpotText { get; private set; }

    public string DrawTimeFullText
    {
      get
      {
        // DrawTime stays MinValue until HandleGameData has read a draw, so there is nothing to
        // show yet.
        if (DrawTime == DateTime.MinValue)
        {
          return string.Empty;
        }
        // Both parts use French names and the 24-hour clock: the weekday and month are spelled
        // out, and the time reads like 20h30.
        return "Prochain tirage le " + DrawTime.ToString("dddd d MMMM", french) + " à " + DrawTime.ToString("HH'h'mm", french);
      }
    }

    /// <summary>
    /// The /boot body as the server sent it, kept in PlayerPrefs so the next start can reuse it.
    /// </summary>
    public string GameData
    {
      get
      {
        string data = PlayerPrefs.GetString(GAME_DATA_KEY, string.Empty);
        // A stored empty string reads as null, which matches the setter: it deletes the key for
        // null or empty.
        return (data == string.Empty) ? null : data;
      }
      set
      {
        if (string.IsNullOrEmpty(value))
        {
          PlayerPrefs.DeleteKey(GAME_DATA_KEY);
        }
        else
        {
          PlayerPrefs.SetString(GAME_DATA_KEY, value);
        }
      }
    }

    /// <summary>
    /// True only if a body is stored and its drawTime parses and lies after the local clock's now;
    /// a missing or malformed body gives false instead of throwing.
    /// </summary>
    public bool IsGameDataValid()
    {
      string data = GameData;
      if (data == null)
      {
        return false;
      }
      try
      {
        // Only the shape of this template matters to the deserializer; an absent or null drawTime
        // then fails TryParseDate.
        var def = new { drawTime = string.Empty };
        var response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(data, def);
        DateTime drawTime;
        return TryParseDate(response.drawTime, out drawTime) && drawTime > DateTime.Now;
      }
      catch (Exception ex)
      {
        Debug.LogWarning("ServerManager - IsGameDataValid() unreadable game data: " + ex.Message);
        return false;
      }
    }

    public void HandleGameData(string jsonData, bool fromCache = false)
    {
      // The literal values here only fix the field names and types for DeserializeAnonymousType;
      // the parsed body replaces them.
      var def = new {
        drawId = 0,
        drawTime = string.Empty,
        jackpot = 0.0,
        nbMaxGrids = 0,
        nbNoAdGrids = 0,
        prizeArr = new [] {
          new {
            rank = 18,
            prizeId = 0,
            label = "",
            desc = "",
            cat = "",
            prizeQty = 0.0f,
            imgUrl = ""
          }
        }
      };

      List<Prize> prizes = new List<Prize>();
      DateTime drawTime;
      // Gives response the template's anonymous type, so it can still be read after the try block.
      var response = def;
      try
      {
        response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(jsonData, def);
        if (!TryParseDate(response.drawTime, out drawTime))
        {
          // A body without a readable drawTime counts as unreadable, like a JSON error, so none of
          // the draw's state is updated.
          throw new FormatException("drawTime=" + response.drawTime);
        }
        if (response.prizeArr != null)
        {
          foreach (var p in response.prizeArr)
          {
            prizes.Add(new Prize(p.rank, p.prizeId.ToString(), p.label, p.desc, p.cat, p.prizeQty, p.imgUrl));
          }
        }
      }
      catch (Exception ex)
      {
        Debug.LogError("ServerManager - HandleGameData() unreadable game data: " + ex.Message);
        // Dropping the stored body makes IsGameDataValid false, so a bad body is not reused from
        // the cache.
        GameData = null;
        return;
      }
      prizes.Sort(Prize.comparison);

      // A new draw makes the cached grids, history and winners stale: they are asked for again.
      if (DrawId != 0 && DrawId != response.drawId)
      {
        // DrawId is 0 only before the first body, so the first load resets nothing; a body with
        // the same id keeps the grids and winners.
        GridManager.Instance.GridsLoaded = false;
        AllWinners = null;
      }

      DrawId = response.drawId;
      DrawTime = drawTime;
      JackpotText = FormatJackpot(response.jackpot);
      NbMaxGrids = response.nbMaxGrids;
      // Writes the field, not NbNoAdGrids, so the setter does not drop the stored body; the next
      // lines replace that body anyway.
      nbNoAdGrids = response.nbNoAdGrids;
      Prizes = prizes;
      // Stored last, so only a fully parsed body is ever kept.
      GameData = jsonData;

      Debug.Log("ServerManager - HandleGameData() fromCache=" + fromCache + " drawId=" + DrawId + " drawTime=" + DrawTime + " jackpot=" + JackpotText + " nbMaxGrids=" + NbMaxGrids + " nbNoAdGrids=" + nbNoAdGrids + " prizes=" + Prizes.Count);
    }

    public void ClearGameData()
    {
      Debug.Log("ServerManager - ClearGameData()");
      GameData = null;
      // The history loaded before a draw ends lacks its gains: the next screen asks for it again.
      GridManager.Instance.ClearCache();
    }

    /// <summary>
    /// Linear search that returns the first prize with that rank, or null if there is none, which
    /// includes the time before any game data.
    /// </summary>
    public Prize GetPrizeByRank(int rank)
    {
      foreach (var p in Prizes)
      {
        if (p.Rank == rank)
        {
          return p;
        }
      }
      return null;
    }

    public void HandleWinners(string jsonData)
    {
      var def = new { winnerArr = new [] {
          new {
            name = "",
            city = "",
            label = "",
            dt = ""
          }
        }
      };
      List<Winner> winners = new List<Winner>();
      try
      {
        var response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(jsonData, def);
        if (response.winnerArr != null)
        {
          foreach (var w in response.winnerArr)
          {
            DateTime date;
            // A dt that does not match the server format leaves date at DateTime.MinValue, and the
            // winner is still listed.
            TryParseDate(w.dt, out date);
            winners.Add(new Winner(w.name, w.city, w.label, date));
          }
        }
      }
      catch (Exception ex)
      {
        Debug.LogError("ServerManager - HandleWinners() unreadable winners: " + ex.Message);
        // On failure AllWinners keeps its previous list, or stays null if no list was ever loaded.
        return;
      }
      AllWinners = winners;
      Debug.Log("ServerManager - HandleWinners() winners=" + AllWinners.Count);
    }

    public void HandleLogMessage(string condition, string stackTrace, LogType type)
    {
      // Gives lines such as "14:05:09 [Error] message"; only errors and exceptions get their stack
      // trace appended.
      string line = DateTime.Now.ToString("HH:mm:ss") + " [" + type + "] " + condition;
      if ((type == LogType.Error || type == LogType.Exception) && !string.IsNullOrEmpty(stackTrace))
      {
        line += "\n" + stackTrace.TrimEnd();
      }
      lock (logQueue)
      {
        logQueue.Enqueue(line);
        // When the 51st line arrives, the oldest is dropped, so the queue holds the last 50.
        while (logQueue.Count > MAX_LOG_LINES)
        {
          logQueue.Dequeue();
        }
      }

      // SendLogs logs the request itself, and an error inside it must not send again.
      if ((type == LogType.Error || type == LogType.Exception) && !sendingLogs)
      {
        sendingLogs = true;
        try
        {
          ApiManager.Instance.SendLogs(condition);
        }
        finally
        {
          sendingLogs = false;
        }
      }
    }

    private static string FormatJackpot(double amount)
    {
      // Cloned so the changed group separator does not alter the shared french culture that
      // DrawTimeFullText also uses.
      NumberFormatInfo format = (NumberFormatInfo)french.NumberFormat.Clone();
      format.NumberGroupSeparator = " ";
      // Whole amounts get no decimals and others get two, with a French comma and a space between
      // thousands: 1234567 gives "1 234 567 €", and 1234.5 gives "1 234,50 €".
      string digits = (amount == Math.Floor(amount)) ? "N0" : "N2";
      return amount.ToString(digits, format) + " €";
    }

    private static bool TryParseDate(string text, out DateTime date)
    {
      // Accepts only this exact layout with 24-hour time and seconds; the result has no time zone
      // and is compared with the local clock.
      return DateTime.TryParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }
  }
}
