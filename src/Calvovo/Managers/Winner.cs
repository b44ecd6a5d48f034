using System;

namespace Calvovo.Managers
{
  /// <summary>
  /// One winner of a past draw, as the /gain list gives it.
  /// </summary>
  public class Winner
  {
    public Winner(string name, string city, string label, DateTime date)
    {
      Name = name;
      City = city;
      Label = label;
      Date = date;
    }

    public string Name { get; set; }

    public string City { get; set; }

    public string Label { get; set; }

    public DateTime Date { get; set; }
  }
}
