/*
 * Describes one prize and its claim state. It holds the rank it was won at, its category and
 * amount, its display text, and the reference code, id, draw and expiry filled in later. Lists of
 * prizes are ordered by rank through the shared comparison. HandleData merges later server details
 * into an existing instance.
 */
using System;

namespace Calvovo.Managers
{
  public class Prize
  {
    public const string CATEGORY_FREE_GRID = "freegrid";
    public const string CATEGORY_CASH = "cash";
    public const string CATEGORY_COUPON = "coupon";

    /// <summary>
    /// These are the status values; a new prize starts as STATUS_INIT.
    /// </summary>
    public const string STATUS_ANALYSING = "analysing";
    public const string STATUS_INIT = "init";
    public const string STATUS_OPENED = "opened";
    public const string STATUS_USED = "used";

    public Prize(int rank, string id, string label, string desc, string category, float amount, string imageUrl)
    {
      Rank = rank;
      Id = id;
      // label is a format string with the amount as {0}: "{0} free grids" with amount 3 becomes "3
      // free grids". A label using any other placeholder index makes string.Format throw
      // FormatException.
      Label = string.Format(label, amount);
      Desc = desc;
      // ClaimDesc starts as the description and is overwritten when claim instructions arrive.
      ClaimDesc = desc;
      Category = category;
      Amount = amount;
      ImageUrl = imageUrl;
      RefCode = null;
      RefId = 0;
      DrawId = 0;
      Status = STATUS_INIT;
      DtExpire = null;
    }

    /// <summary>
    /// Sorts by ascending rank, so rank 1 comes first.
    /// </summary>
    public static Comparison<Prize> comparison = (x, y) => {
        return x.Rank.CompareTo(y.Rank);
      };

    /// <summary>
    /// Only fields that arrive non-empty are overwritten. Missing or empty keys change nothing.
    /// </summary>
    public void HandleData(string jsonData)
    {
      var def = new { gainCode = string.Empty, expirationDate = string.Empty };
      var response = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(jsonData, def);
      if (!string.IsNullOrEmpty(response.gainCode))
      {
        RefCode = response.gainCode;
      }
      if (!string.IsNullOrEmpty(response.expirationDate))
      {
        DtExpire = response.expirationDate;
      }
    }

    public int Rank { get; set; }
    
    public string Id { get; set; }
    
    public string Label { get; set; }
    
    public string Desc { get; set; }
    
    public string ClaimDesc { get; set; }
    
    public string Category { get; set; }
    
    public float Amount { get; set; }
    
    public string ImageUrl { get; set; }
    
    public string RefCode { get; set; }
    
    public int RefId { get; set; }

    public int DrawId { get; set; }
    
    public string Status { get; set; }

    public string DtExpire { get; set; }
  }
}
