/*
 * Keeps the player's grids for the current draw and a paged history of past draws. Current grids
 * come from the server through LoadFromJson, from PlayerPrefs through LoadFromCache, or one at a
 * time through AddGrid. Every one of those paths goes through SaveAddedGrid, which keeps
 * ServerManager's played-grid count equal to the list size. The cache stores each grid as JSON
 * joined by '#' and tagged with the draw id, and it is used only when that id matches the server's
 * current draw. HandleHistory merges pages of past draws by offset and marks the history complete
 * when a page comes back short.
 */
using System;
using System.Collections.Generic;

namespace Calvovo.Managers
{
  public class GridManager
  {
    private static GridManager instance;
    
    public bool NeedReloadHistory;
    /// <summary>
    /// Set by HandleHistory when a page is shorter than its limit, and reset by ClearCache.
    /// </summary>
    public bool HistoryCompleted;
    public int HistoryLoadStep = 10;

		public GridManager()
		{
		}

    public static GridManager Instance
    {
      get 
      {
        if (instance == null)
        {
          instance = new GridManager();
          instance.GridsLoaded = false;
          instance.CurrentGrids = null;
        }
        return instance;
      }
    }

    public bool ReachedMaxGrids
    {
      get
      {
        // True once the played-grid count reaches the server's limit.
        return ServerManager.Instance.NbPlayedGrids >= ServerManager.Instance.NbMaxGrids;
      }
    }
    
    public List<Grid> CurrentGrids { get; set; }
    
    public bool GridsLoaded { get; set; }

    private List<Draw> history;
    
    public List<Draw> History
    {
      get
      {
        return history;
      }
    }

    public List<Grid> GetGrids(int drawId=0)
    {
      List<Grid> grids = new List<Grid>();

      // drawId 0 means the current draw, and the live CurrentGrids list itself is returned, so a
      // caller that changes it changes the manager's state. Before the grids are loaded, a new
      // empty list is returned instead.
      if (drawId == 0)
      {
        if (GridsLoaded)
        {
          return CurrentGrids;
        }
        else
        {
          return grids;
        }
      }

      // Any other id is looked up in the loaded history; an unknown id gives an empty list.
      if (history != null && history.Count > 0)
      {
        foreach (var d in history)
        {
          if (d.Id == drawId)
          {
            return d.Grids;
          }
        }
      }
      return grids;
    }

    public void HandleHistory(string jsonData, int offset=0, int limit=0)
    {
      // Serves as a template for the anonymous deserialization; only its shape and types matter.
      var def = new { drawArr = new [] {
          new {
            id = "0",
            dt = "",
            openFlg = "N",
            balls = new int[]{0},
            zodiacs = new int[]{0},
            grids = new [] {
              new {
                balls = new int[]{0},
                zodiacs = new int[]{0},
                prize = new {
                  rank = 18,
                  prizeId = 0,
                  label = "",
                  desc = "",
                  cat = "",
                  prizeQty = 0.0f,
                  imgUrl = "",
                  gainStatus = "init",
                  gainId = 0,
                  gainCode = "",
                  expirationDate = "",
                  claimMethod = ""
                }
              }
            }
          }
        }
      };
      var response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(jsonData, def);
      UnityEngine.Debug.Log("GridManager - HandleHistory() offset="+offset+" limit="+limit+" received="+response.drawArr.Length);
      if (history == null)
      {
        history = new List<Draw>();
      }
      // offset is the history position for the first kept draw: existing entries from there on are
      // overwritten and the rest are appended. Open draws are skipped without taking a position.
      // Example: offset 10 on a 12-entry history overwrites positions 10 and 11 and appends from
      // 12.
      int index = offset;
      foreach (var da in response.drawArr)
      {
        if (da.openFlg == "Y")
        {
          continue;
        }

        Draw d = new Draw(int.Parse(da.id), da.dt, (da.openFlg == "Y"));
        // A draw with no balls gets no Grid.
        if (da.balls.Length > 0)
        {
          var spheres = new List<int>();
          spheres.AddRange(da.balls);
          spheres.AddRange(da.zodiacs);
          d.Grid = new Grid();
          d.Grid.SphereIds = spheres;
          d.Grid.DrawId = d.Id;
        }
        // Each player grid is stored as balls then zodiacs and tagged with the draw id.
        foreach (var g in da.grids)
        {
          var spheres = new List<int>();
          spheres.AddRange(g.balls);
          spheres.AddRange(g.zodiacs);
          Grid grid = new Grid();
          grid.DrawId = d.Id;
          grid.SphereIds = spheres;
          d.Grids.Add(grid);

          var p = g.prize;
          if (p != null)
          {
            // A prize is kept only when it has a non-empty label and a non-zero id. The optional
            // gain fields overwrite the constructor's defaults only when they are present.
            if (p.label!= null && p.label != string.Empty && p.prizeId != 0)
            {
              Prize pz = new Prize(p.rank, p.prizeId.ToString(), p.label, p.desc, p.cat, p.prizeQty, p.imgUrl);
              if (p.gainId != 0)
              {
                pz.RefId = p.gainId;
              }
              if (!string.IsNullOrEmpty(p.gainCode))
              {
                pz.RefCode = p.gainCode;
              }
              if (!string.IsNullOrEmpty(p.expirationDate))
              {
                pz.DtExpire = p.expirationDate;
              }
              if (!string.IsNullOrEmpty(p.claimMethod))
              {
                pz.ClaimDesc = p.claimMethod;
              }
              pz.Status = p.gainStatus;
              pz.DrawId = d.Id;
              d.Prizes.Add(pz);
            }
            // Sorting after each grid keeps Prizes ordered by rank, best first.
            d.Prizes.Sort(Prize.comparison);
          }
        }
        if (index >= history.Count)
        {
          history.Add(d);
        }
        else
        {
          history[index] = d;
        }
        index++;
      }
      // A short page means the server has nothing more. Example: with limit 10, receiving 4 draws
      // sets HistoryCompleted, and that count includes skipped open draws. With the default limit
      // of 0 the check never passes.
      if (response.drawArr.Length < limit)
      {
        UnityEngine.Debug.Log("GridManager - HandleHistory() History completed!");
        HistoryCompleted = true;
      }
    }

    public void LoadFromJson(string jsonData)
    {
      // The current grids are replaced, not merged.
      if (CurrentGrids == null)
      {
        CurrentGrids = new List<Grid>();
      }
      else 
      {
        CurrentGrids.Clear();
      }

      var def = new { gridArr = new [] {
          new {
            balls = new int[]{0},
            zodiacs = new int[]{0}
          }
        }
      };
      var response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(jsonData, def);
      for (int i=0; i<response.gridArr.Length; i++)
      {
        // Joins balls and zodiacs into one array, so positions 5 and up are zodiacs as Grid
        // expects. Every grid is tagged with the server's current draw id.
        int[] data = new int[response.gridArr[i].balls.Length + response.gridArr[i].zodiacs.Length];
        response.gridArr[i].balls.CopyTo(data, 0);
        response.gridArr[i].zodiacs.CopyTo(data, response.gridArr[i].balls.Length);
        Grid g = new Grid(data);
        g.DrawId = ServerManager.Instance.DrawId;
        SaveAddedGrid(g, true);
      }
      instance.GridsLoaded = true;

      // GridsLoaded is set by now, so GetGrids returns CurrentGrids and the count equals the list
      // size.
      ServerManager.Instance.NbPlayedGrids = GetGrids().Count;
      UnityEngine.Debug.Log("GridManager - LoadFromJson() NbPlayedGrids = " + ServerManager.Instance.NbPlayedGrids);

      // SaveAddedGrid already wrote the cache for each grid; this last write also covers an empty
      // gridArr, where SaveAddedGrid never ran.
      SaveInCache();
    }

    public void LoadFromCache()
    {
      // Grids already loaded from the server take precedence over the cache.
      if (GridsLoaded)
      {
        return;
      }
      if (CurrentGrids == null)
      {
        CurrentGrids = new List<Grid>();
      }
      else 
      {
        CurrentGrids.Clear();
      }

			int drawId = UnityEngine.PlayerPrefs.GetInt("CurrentGridsDrawId", 0);
			// The cache belongs to one draw. A different id clears it, which also drops the loaded
			// history, and leaves GridsLoaded false.
			if (drawId == ServerManager.Instance.DrawId)
			{
				string gridsStr = UnityEngine.PlayerPrefs.GetString("CurrentGrids", string.Empty);
				UnityEngine.Debug.Log("GridManager - LoadFromCache() " + gridsStr);
				if (gridsStr != string.Empty)
				{
					string[] grids = gridsStr.Split('#');
					foreach(var serial in grids)
					{
						Grid g = Newtonsoft.Json.JsonConvert.DeserializeObject<Grid>(serial);
						// Passes false because the grids are being read from the cache, so it
						// isn't rewritten for each entry.
						SaveAddedGrid(g, false);
					}
				}
				GridsLoaded = true;
			}
			else
			{
				ClearCache();
			}
    }

		private void SaveInCache()
		{
			if (CurrentGrids != null)
			{
				var serials = new List<string>();
				foreach (var g in CurrentGrids)
			  {
					// A serialized grid holds only ints and two property names, so '#' never
					// appears inside one and can serve as the separator.
					serials.Add(g.GetStringFormat());
				}
				string data = string.Join("#", serials.ToArray());
				UnityEngine.PlayerPrefs.SetString("CurrentGrids", data);
				// Storing the draw id lets LoadFromCache reject grids from an older draw.
				UnityEngine.PlayerPrefs.SetInt("CurrentGridsDrawId", ServerManager.Instance.DrawId);
				UnityEngine.Debug.Log("GridManager - SaveInCache() " + data);
			}
		}

		public void ClearCache()
		{
			UnityEngine.PlayerPrefs.DeleteKey("CurrentGrids");
			UnityEngine.PlayerPrefs.DeleteKey("CurrentGridsDrawId");
      // History is dropped too, so the next history load starts again from scratch.
      HistoryCompleted = false;
      history = null;
		}

    public void AddGrid(IEnumerable<int> ids, ApiManager.HTTPCallbackDelegate callback=null)
    {
      Grid g = new Grid(ids);

      // Only complete seven-id grids are posted. A wrong size returns before the callback, so the
      // caller gets no answer.
      if (g.Count() != 7)
      {
        UnityEngine.Debug.LogError("Wrong Grid Size!");        
        return;
      }

      // The no-ad flag is decided before posting, and the counter drops only after the server
      // accepts the grid.
      bool withNoAd = ServerManager.Instance.NbNoAdGrids > 0;
      ApiManager.Instance.PostGrid(
        g, withNoAd, 
        (success, jsonData) => {
          if (success)
          {
            var def = new { drawId = "0" };
            var response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(jsonData, def);
            // The server's response says which draw the grid was placed in.
            g.DrawId = int.Parse(response.drawId);
            // set current draw id for save current grid
            SaveAddedGrid(g, true);
            if (ServerManager.Instance.NbNoAdGrids > 0)
            {
              ServerManager.Instance.NbNoAdGrids -= 1;
            }
          }
          // The callback runs on success and on failure alike, with the raw response.
          if (callback != null)
          {
            callback(success, jsonData);
          }
          return;
        }
      );
    }

    private void SaveAddedGrid(Grid grid, bool saveInCache=true)
    {
      UnityEngine.Debug.Log("SaveAddedGrid " + grid.GetStringFormat());
      if (CurrentGrids == null)
      {
        CurrentGrids = new List<Grid>();
      }

      CurrentGrids.Add(grid);
      // After an add, the played count always equals the list size.
      ServerManager.Instance.NbPlayedGrids = CurrentGrids.Count;
      UnityEngine.Debug.Log("GridManager - SaveAddedGrid() NbPlayedGrids = " + ServerManager.Instance.NbPlayedGrids);
      
      if (saveInCache)
      {
        SaveInCache();
      }
    }
  }
}
