/*
 * Checks how GridManager builds its draw history from pages passed to HandleHistory with an offset
 * and a page size, reading back the held draw ids in order. The constructor resets the game's
 * statics so each test starts with no history.
 */
using System.Linq;
using Calvovo.Managers;
using Xunit;

namespace Tests
{
	public class HistoryRulesTests
	{
		public HistoryRulesTests()
		{
			GameSession.ResetStatics(typeof(GridManager).Assembly);
			UnityEngine.PlayerPrefs.FilePath = null;
		}

		static string Page(params int[] ids)
		{
			return "{\"drawArr\":[" + string.Join(",", ids.Select(id => "{\"id\":\"" + id + "\",\"dt\":\"2026-12-0" + (id % 9 + 1) + " 20:00:00\",\"openFlg\":\"N\",\"balls\":[1,2,3,4,5],\"zodiacs\":[1,2],\"grids\":[]}")) + "]}";
		}

		static int[] Held()
		{
			return GridManager.Instance.History.Select(d => d.Id).ToArray();
		}

		[Fact]
		public void APageIsPlacedAtItsOffsetAndAShortPageCompletesTheHistory()
		{
			GridManager grids = GridManager.Instance;
			grids.HandleHistory(Page(10, 9), 0, 2);
			// The second page at offset 1 replaces id 9, so ids 10, 9 and then 8, 7 leave 10, 8,
			// 7.
			grids.HandleHistory(Page(8, 7), 1, 2);
			Assert.Equal(new[] { 10, 8, 7 }, Held());
			Assert.False(grids.HistoryCompleted);

			// A page of one, shorter than the size 2, marks the history complete. Although its
			// offset is 5, it lands right after 7.
			grids.HandleHistory(Page(6), 5, 2);
			Assert.Equal(new[] { 10, 8, 7, 6 }, Held());
			Assert.True(grids.HistoryCompleted);
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 1, 2 }, grids.History[0].Grid.SphereIds);
		}
	}
}
