/*
 * Holds one draw with its id, parsed date, open flag, prizes and grids, and a shared comparison
 * that orders draws by id.
 */
using System;
using System.Collections.Generic;

namespace Calvovo.Managers
{
    public class Draw
    {
        /// <summary>
        /// The negated CompareTo sorts the highest id first; for example, ids 3, 7 and 5 sort to 7,
        /// 5, 3.
        /// </summary>
        public static Comparison<Draw> comparison = new Comparison<Draw>((x, y) => -x.Id.CompareTo(y.Id));

        public Draw(int id, string date = null, bool isOpened = false)
        {
            Id = id;
            Date = DateTime.Parse(date);
            Prizes = new List<Prize>();
            Grid = null;
            IsOpened = isOpened;
            Grids = new List<Grid>();
        }

        public bool IsOpened { get; set; }
        public Grid Grid { get; set; }
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string DateToString
        {
            get
            {
                return Date.ToString("dd/MM/yyyy");
            }
        }
        public List<Prize> Prizes { get; set; }
        public List<Grid> Grids { get; set; }
    }
}
