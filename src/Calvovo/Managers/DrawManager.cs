/*
 * Runs one live draw: LiveUpdate fills BallsToDraw from the server, or from a stored Draw during
 * replay, and sets DtNextBall. Each DrawNextBall call then reveals one more entry and rescores the
 * player's grids. DrawNextBall only reads positions of BallsToDraw that are already filled, so it
 * returns nothing new until LiveUpdate has supplied that position. When the seventh entry lands
 * outside replay, the result is kept in SavedDraw if the player has grids, and the server's game
 * data is cleared. GetPrizes then totals what WinningGrids earned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calvovo.Managers
{
  public class DrawManager
  {
    private static DrawManager instance;

    /// <summary>
    /// The two tables are read in pairs: rank i+1 means exactly ranksBalls[i] ball matches and
    /// ranksZodiacs[i] zodiac matches. Both hold 17 entries, so ranks run from 1 to 17, and 18
    /// means the pair is not listed.
    /// </summary>
    public static int[] ranksBalls = {5,5,5,4,4,3,4,2,3,3,1,0,2,2,1,0,1};
    public static int[] ranksZodiacs = {2,1,0,2,1,2,0,2,1,0,2,2,1,0,1,1,0};
    
    /// <summary>
    /// Holds the whole sequence for the current draw, balls first and then zodiacs. DrawNextBall
    /// reveals the entry at position CurrentDraw.Count(), so a shorter list means the next entry
    /// isn't known yet.
    /// </summary>
    public List<int> BallsToDraw = new List<int>();
    
    private Draw _replayDraw;
    private int _replayStep;
    /// <summary>
    /// Both tables are indexed by _replayStep. Each replay LiveUpdate waits replayDelays[step]
    /// seconds and exposes the first replayBalls[step] entries of the stored draw. Step 0 exposes
    /// none, and steps 7 and 8 expose all seven.
    /// </summary>
    private static float[] replayDelays = new float[] {7f, 7f, 7f, 7f, 7f, 12f, 7f, 7f, 0f};
    private static int[] replayBalls = new int[] {0, 1, 2, 3, 4, 5, 6, 7, 7};

    public static DrawManager Instance
    {
      get 
      {
        if (instance == null)
        {
          instance = new DrawManager();
          // Reset clears every field and sets BestRank to 18, so a fresh instance starts with no
          // draw.
          instance.Reset();
        }
        return instance;
      }
    }

		public void Reset()
		{
			CurrentDraw = null;
			SavedDraw = null;
			PlayerGrids = null;
			BestGrid = null;
			// 18 is what GetRank returns when no pair matches, so it ranks below every real rank.
			BestRank = 18;
			NbBalls = 0;
			WinningGrids = null;
			_replayDraw = null;
			_replayStep = 0;
		}
    
    public Grid CurrentDraw { get; set; }
    
    public Draw SavedDraw { get; set; }
    
    public List<Grid> PlayerGrids { get; set; }
    
    public Grid BestGrid { get; set; }
    
    public int BestRank { get; set; }
    
    public int NbBalls { get; set; }

    public DateTime DtNextBall { get; set; }

    public float NextBallDelay
    {
      get
      {
        // MinValue means no time was ever set. Otherwise the result is the seconds left, which
        // turns negative once the time has passed.
        if (DtNextBall == DateTime.MinValue)
        {
          return 0f;
        }
        else 
        {
          TimeSpan ts = Instance.DtNextBall - DateTime.Now;
          Debug.Log("NextBallDelay=" + ts.TotalSeconds);
          return (float)ts.TotalSeconds;
        }
      }
    }

    public List<Grid> WinningGrids { get; set; }

    public int DrawNextBall()
    {
      // Seven entries complete a draw; further calls return 0 and change nothing.
      if (CurrentDraw.Count() >= 7)
      {
        return 0;
      }

      int ball = 0;
      if (BallsToDraw.Count > Instance.CurrentDraw.Count())
      {
        ball = BallsToDraw[Instance.CurrentDraw.Count()];
      }

      // 0 means there is no ball yet: either BallsToDraw is too short, or the server sent 0 at
      // that position.
      if (ball > 0)
      {
        Instance.CurrentDraw.SphereIds.Add(ball);
        Debug.Log("DrawNextBall=" + ball);
        UpdateScore();
        // Only a live draw, never a replay, is saved and clears the server's game data. SaveDraw
        // reads WinningGrids, so it must run after UpdateScore above.
        if (CurrentDraw.Count() == 7 && _replayDraw == null)
        {
          if (PlayerGrids.Count > 0)
          {
            SaveDraw();
          }
          ServerManager.Instance.ClearGameData();
        }
      }
      return ball;
    }

    public void LiveUpdate(Action callback=null)
    {
      if (_replayDraw != null)
      {
        // Replay needs no server call: the step tables pick the delay and how many of the stored
        // ids to expose. The stored grid must hold at least seven ids, or RemoveRange throws.
        // Example: step 2 keeps the first two ids, so DrawNextBall can reveal at most the second
        // entry.
        float delay = replayDelays[_replayStep];
        DtNextBall = DateTime.Now.AddSeconds(delay);
        int nb = replayBalls[_replayStep];
        BallsToDraw.Clear();
        BallsToDraw.AddRange(_replayDraw.Grid.SphereIds);
        BallsToDraw.RemoveRange(nb, 7-nb);
        _replayStep += 1;

        if (callback != null)
        {
          callback();
        }
        return;
      }

      ApiManager.Instance.LiveDrawUpdate(
        (success, jsonData) => {
          // A failed update keeps the draw as it was; the callback still runs.
          if (!success)
          {
            if (callback != null)
            {
              callback();
            }
            return;
          }
          // Serves as a template for the anonymous deserialization; only its shape and types
          // matter.
          var def = new { id = "0", state = "N", balls = new int[]{0}, zodiacs = new int[]{0}, next = 0.0f };
          var response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(jsonData, def);
          
          CurrentDraw.DrawId = int.Parse(response.id);
          BallsToDraw.Clear();
          // Appends balls and then zodiacs, which matches Grid's layout where positions 5 and up
          // are zodiacs.
          BallsToDraw.AddRange(response.balls);
          BallsToDraw.AddRange(response.zodiacs);
          DtNextBall = DateTime.Now.AddSeconds(response.next + 0.2f);
          if (callback != null)
          {
            callback();
          }
          return;
        }
      );
    }

    /// <summary>
    /// Puts the manager in replay mode until Reset clears _replayDraw. BallsToDraw is emptied, so
    /// nothing is revealed until the next LiveUpdate fills it.
    /// </summary>
    public void Replay(Draw draw)
    {
      _replayDraw = draw;
      CurrentDraw.DrawId = draw.Id;
      BallsToDraw.Clear();
    }

    public void UpdateScore()
    {
      // Recomputes everything from scratch on each call. Grids from other draws are ignored,
      // NbBalls sums matches over all counted grids, and a grid counts as winning when its rank
      // has a server prize.
      if (CurrentDraw != null && PlayerGrids != null)
      {
        BestGrid = null;
        BestRank = 18;
        NbBalls = 0;
        WinningGrids = new List<Grid>();
        
        foreach (var g in PlayerGrids)
        {
          if (g.DrawId == CurrentDraw.DrawId)
          {
            int balls = 0;
            int zodiacs = 0;
            g.CompareTo(CurrentDraw, out balls, out zodiacs);
            NbBalls += balls;
            NbBalls += zodiacs;

            int rank = GetRank(balls, zodiacs);
            var p = ServerManager.Instance.GetPrizeByRank(rank);
            if (p != null)
            {
              WinningGrids.Add(g);
            }
            Debug.Log("UpdateScore g=" + g.GetStringFormat() + " balls=" + balls + " zodiacs=" + zodiacs + " rank=" + rank);
            // A lower rank is better; on a tie, the first grid to reach the lowest rank stays as
            // BestGrid.
            if (rank < BestRank)
            {
              BestRank = rank;
              BestGrid = g;
            }
          }
        }
      } 
    }

    /// <summary>
    /// Searches the table linearly for the pair. Example: 4 balls and 1 zodiac match index 4, which
    /// gives rank 5; 0 balls and 0 zodiacs appear nowhere, which gives 18.
    /// </summary>
    private int GetRank(int balls, int zodiacs)
    {
      for (int i=0; i<ranksBalls.Length; i++)
      {
        if (ranksBalls[i] == balls && ranksZodiacs[i] == zodiacs)
        {
          return i+1;
        }
      }
      return 18;
    }
    
    public void GetPrizes(out int grids, out float cash, out List<Prize> prizes, out bool jackpot)
    {
      // The outputs are set before the early return, so a caller with no wins gets zeros, false
      // and an empty list.
      grids = 0;
      cash = 0;
      prizes = new List<Prize>();
      jackpot = false;
      if (WinningGrids == null || WinningGrids.Count == 0)
      {
        return;
      }
      foreach (var g in WinningGrids)
      {
        int balls = 0;
        int zodiacs = 0;
        g.CompareTo(CurrentDraw, out balls, out zodiacs);
        
        int rank = GetRank(balls, zodiacs);
        var p = ServerManager.Instance.GetPrizeByRank(rank);
        if (p != null)
        {
          Debug.Log("GetPrizes rank=" + rank + " => " + p.Label + "(" + p.Category + ":" + p.Amount + ")");
          // Rank 1 sets the jackpot flag on top of whatever category its prize falls in.
          if (rank == 1)
          {
            jackpot = true;
          }
          if (p.Category == Prize.CATEGORY_FREE_GRID)
          {
            // Free-grid amounts are truncated to whole grids and summed, cash amounts are summed,
            // and prizes of any other category are returned as objects.
            grids += (int)p.Amount;
          }
          else if (p.Category == Prize.CATEGORY_CASH)
          {
            cash += p.Amount;
          }
          else
          {
            prizes.Add(p);
          }
        }
      }
    }
    
    public void SaveDraw()
    {
      if (_replayDraw != null)
      {
        return;
      }

      // One prize is added per winning grid, so two grids winning the same rank add it twice.
      // d.Grid refers to the CurrentDraw object itself, not a copy.
      Draw d = new Draw(ServerManager.Instance.DrawId, DateTime.Now.ToShortDateString(), false);
      if (WinningGrids != null && WinningGrids.Count > 0)
      {
        foreach (var g in WinningGrids)
        {
          int balls = 0;
          int zodiacs = 0;
          g.CompareTo(CurrentDraw, out balls, out zodiacs);
          
          int rank = GetRank(balls, zodiacs);
          var p = ServerManager.Instance.GetPrizeByRank(rank);
          if (p != null)
          {
            d.Prizes.Add(p);
          }
        }
      }

      d.Grid = CurrentDraw;
      SavedDraw = d;
    }
  }
}
