/*
 * Holds one set of sphere ids, with five balls at positions 0 to 4 and zodiacs from position 5,
 * plus the draw they belong to. CompareTo counts how many of another grid's ids appear in the
 * matching section of this one, and those counts feed the rank lookup. A grid also serializes
 * itself to JSON for logs and caching.
 */
using System;
using System.Collections.Generic;

namespace Calvovo.Managers
{
  public class Grid
  {
    public Grid()
    {
      SphereIds = new List<int>();
    }

		public Grid(IEnumerable<int> ids)
    {
      SphereIds = new List<int>(ids);
    }

    public List<int> SphereIds { get; set; }

    public int Count()
    {
      return SphereIds.Count;
    }

    public int GetElement(int index)
    {
      return SphereIds[index];
    }

    /// <summary>
    /// Position matters: a zodiac counts only if its last occurrence is at index 5 or later, a ball
    /// only if its first occurrence is before index 5.
    /// </summary>
    public bool HasElement(int element, bool isSign)
    {
      if (isSign)
      {
        return (SphereIds.Contains(element) && (SphereIds.LastIndexOf(element) >= 5));
      }
      else
      {
        return (SphereIds.Contains(element) && (SphereIds.IndexOf(element) < 5));
      }
    }

    public bool isEmpty()
    {
      return (SphereIds.Count == 0);
    }

		public int DrawId { get; set; }


    public string GetStringFormat()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(this);
		}

    public void CompareTo(Grid g, out int balls, out int zodiacs)
    {
      balls = 0;
      zodiacs = 0;
      // Walks at most seven positions and stops at the end of the shorter grid, so a draw with
      // three entries so far yields counts for those three only. Example: if g holds 12 at
      // position 1 and this grid holds 12 at position 3, balls goes up by 1.
      for (int i=0; i<7; i++)
      {
        if (i >= SphereIds.Count || i >= g.SphereIds.Count)
        {
          return;
        }
        bool sign = (i >= 5);
        if (HasElement(g.GetElement(i), sign))
        {
          if (sign)
          {
            zodiacs += 1;
          }
          else
          {
            balls += 1;
          }
        }
      }
    }

		public void Log()
		{
			foreach(var id in SphereIds)
			{
				UnityEngine.Debug.Log("sphereId: " + id);
			}
		}
  }
}
