/*
 * Checks the draw rules against the fixed Boot reply: ServerManager reads its game data and prize
 * table, then DrawManager ranks each player grid against the current draw and sums what they win.
 * Because xUnit builds a new instance for each test, the constructor runs before each one,
 * resetting the statics and loading Boot again.
 */
using System.Collections.Generic;
using Calvovo.Managers;
using Xunit;

namespace Tests
{
	public class DrawRulesTests
	{
		const string Boot = "{\"drawId\":7,\"drawTime\":\"2030-01-05 20:00:00\",\"jackpot\":1000000,\"nbMaxGrids\":10,\"nbNoAdGrids\":0,\"prizeArr\":["
			+ "{\"rank\":10,\"prizeId\":110,\"label\":\"{0} grilles gratuites\",\"desc\":\"\",\"cat\":\"freegrid\",\"prizeQty\":3,\"imgUrl\":\"\"},"
			+ "{\"rank\":1,\"prizeId\":101,\"label\":\"Jackpot de {0} €\",\"desc\":\"\",\"cat\":\"cash\",\"prizeQty\":1000000,\"imgUrl\":\"\"},"
			+ "{\"rank\":9,\"prizeId\":109,\"label\":\"Bon d'achat de {0} €\",\"desc\":\"\",\"cat\":\"coupon\",\"prizeQty\":10,\"imgUrl\":\"\"},"
			+ "{\"rank\":12,\"prizeId\":112,\"label\":\"{0} grille gratuite\",\"desc\":\"\",\"cat\":\"freegrid\",\"prizeQty\":1,\"imgUrl\":\"\"}]}";

		public DrawRulesTests()
		{
			GameSession.ResetStatics(typeof(DrawManager).Assembly);
			UnityEngine.PlayerPrefs.FilePath = null;
			ServerManager.Instance.HandleGameData(Boot);
		}

		static Grid Grid(params int[] ids)
		{
			return new Grid(ids) { DrawId = 7 };
		}

		[Fact]
		public void EachGridIsRankedAgainstTheDrawAndPrizedFromTheBootTable()
		{
			Grid jackpot = Grid(1, 2, 3, 4, 5, 1, 2);
			DrawManager draw = DrawManager.Instance;
			draw.CurrentDraw = Grid(1, 2, 3, 4, 5, 1, 2);
			// Against 1 2 3 4 5 with signs 1 2 these grids match 3 + 1, 5 + 2, 3 + 0, 0 + 2 (signs
			// count in either order) and nothing; the last would be a jackpot but belongs to draw
			// 6. So WinningGrids counts 4, and NbBalls = 4 + 7 + 3 + 2 = 16.
			draw.PlayerGrids = new List<Grid> {
				Grid(1, 2, 3, 40, 41, 1, 9),
				jackpot,
				Grid(1, 2, 3, 40, 41, 8, 9),
				Grid(30, 31, 32, 40, 41, 2, 1),
				Grid(30, 31, 32, 40, 41, 8, 9),
				new Grid(new[] { 1, 2, 3, 4, 5, 1, 2 }) { DrawId = 6 }
			};

			draw.UpdateScore();

			Assert.Equal(1, draw.BestRank);
			Assert.Same(jackpot, draw.BestGrid);
			Assert.Equal(4, draw.WinningGrids.Count);
			Assert.Equal(4 + 7 + 3 + 2, draw.NbBalls);

			// The free-grid prizes of ranks 10 and 12 add up to 3 + 1, the jackpot goes to cash,
			// and only the coupon is expected in prizes, its label filled with its quantity.
			draw.GetPrizes(out int freeGrids, out float cash, out List<Prize> prizes, out bool isJackpot);
			Assert.Equal(3 + 1, freeGrids);
			Assert.Equal(1000000f, cash);
			Assert.Equal("Bon d'achat de 10 €", Assert.Single(prizes).Label);
			Assert.True(isJackpot);
		}

		[Fact]
		public void BootPrizesAreSortedByRankAndLookedUpByRank()
		{
			// Boot lists ranks 10, 1, 9, 12, and Prizes comes back in ascending rank; a rank
			// missing from the table, such as 2, gives null.
			Assert.Equal(new[] { 1, 9, 10, 12 }, ServerManager.Instance.Prizes.ConvertAll(p => p.Rank));
			Assert.Equal("3 grilles gratuites", ServerManager.Instance.GetPrizeByRank(10).Label);
			Assert.Null(ServerManager.Instance.GetPrizeByRank(2));
		}
	}
}
