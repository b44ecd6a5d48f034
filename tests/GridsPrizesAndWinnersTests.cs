/*
 * Drives the game through GameSession, which clicks buttons, sends keys and returns a text dump of
 * the screen, to check paging in My Grids, the prize list, My Prizes with a claim, and the winners
 * list. Two further tests call GridManager.HandleHistory and Prize.HandleData directly on built
 * JSON. DrawSoon starts a session whose first draw comes a few seconds in with the fixed Result,
 * Play fills and validates one grid, and AwaitDrawEnd moves the client on to draw 2. In the dump,
 * a name after < marks a button and ~x~ marks an item the test expects greyed out.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Calvovo.Managers;
using Example;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class GridsPrizesAndWinnersTests
	{
		static readonly int[] Result = { 1, 2, 3, 4, 5, 1, 2 };

		static GameSession DrawSoon(int seconds = 5)
		{
			return new GameSession(s => { s.FirstDrawDelaySeconds = seconds; s.FixedResult = Result; s.NbNoAdGrids = 10; });
		}

		static void Play(GameSession game, params int[] grid)
		{
			game.Do("click ButtonPlay");
			// The first five values click number buttons and the last two click sign buttons, so
			// 1, 2, 3, 4, 6, 1, 3 clicks Number1 to Number4, Number6, Sign1 and Sign3.
			game.Do(grid.Select((id, i) => "click " + (i < 5 ? "Number" : "Sign") + id).ToArray());
			game.Do("click ButtonValidate");
			Assert.True(game.WaitFor("== CongratulationsScreen"), game.Screen + game.Log);
		}

		// Lets the draw finish away from home, then comes back home, which loads the next draw's game data.
		static void AwaitDrawEnd(GameSession game, string back)
		{
			// Two separate waits are needed: the server reaching draw 2 does not change the
			// client, whose ServerManager.DrawId only moves on after the back step.
			Assert.True(game.Host.RunUntil(() => game.Server.CurrentDrawId == 2, 200));
			game.Do(back);
			Assert.True(game.Host.RunUntil(() => ServerManager.Instance.DrawId == 2, 10));
		}

		static int Count(string screen, string text)
		{
			// Regex.Escape makes the text match literally, so dots or parentheses in prize labels
			// are not read as regex syntax.
			return Regex.Matches(screen, Regex.Escape(text)).Count;
		}

		[Fact]
		public void MyGridsPagesBackToAPastDrawGreyingWhatMissed()
		{
			using (var game = DrawSoon())
			{
				// Against the result 1 2 3 4 5 with signs 1 2, this grid misses only the number 6
				// and the sign 3, which the past-draw page is expected to grey as ~6~ and ~signe
				// 3~.
				Play(game, 1, 2, 3, 4, 6, 1, 3);
				string current = game.Do("click ButtonReturn", "click MenuMyGrids");
				Assert.Contains("Prochain tirage le", current);
				Assert.Contains("  6\n", current);
				AwaitDrawEnd(game, "key escape");
				// Loads one draw per history request, so the left arrow has to fetch the past draw
				// and shows Chargement... first.
				GridManager.Instance.HistoryLoadStep = 1;
				game.Do("click MenuMyGrids");
				// Invoked directly instead of through game.Do, so the screen is read right after
				// the click, while the page still shows the loading text.
				GameHost.Find<Button>("LeftArrow").onClick.Invoke();
				Assert.Contains("Chargement...", game.Screen);
				Assert.True(game.WaitFor("~6~"), game.Screen);
				string past = game.Screen;
				Assert.Contains("  5\n  signe 1\n  signe 2\n  1\n", past);
				Assert.Contains("  signe 1\n  ~signe 3~\n", past);
				Assert.Contains("<LeftArrow", past);
				Assert.Contains("<RightArrow", past);
				Assert.DoesNotContain("Prochain tirage", past);

				// After loading a single draw, the client cannot yet know that draw 1 is the
				// oldest; the next left click is expected to find nothing more, hide the left
				// arrow and keep the same page, so ~6~ is still shown.
				game.Do("click LeftArrow");
				Assert.True(game.Host.RunUntil(() => !game.Screen.Contains("<LeftArrow") && !game.Screen.Contains("Chargement"), 10), game.Screen);
				Assert.Contains("~6~", game.Screen);

				// Going right from the past draw returns to the current draw 2, where the grid
				// played for draw 1 no longer appears.
				current = game.Do("click RightArrow");
				Assert.Contains("Prochain tirage le", current);
				Assert.DoesNotContain("<RightArrow", current);
				Assert.DoesNotContain("  6\n", current);
				Assert.DoesNotContain("Exception", game.Log.ToString());
			}
		}

		[Fact]
		public void PrizesShowOneRowPerPrizeWithItsRankBallsAndImage()
		{
			using (var game = new GameSession())
			{
				game.Do("click MenuPrizes");
				Assert.True(game.WaitFor("Rang 12"), game.Screen);
				string screen = game.Screen;
				// One Rang row is expected for each prize held by ServerManager, and the rank 1
				// row shows its ball rule, its label filled with its quantity, and its
				// description.
				Assert.Equal(ServerManager.Instance.Prizes.Count, Count(screen, "Rang "));
				Assert.Contains("Rang 1\n  5 numéros + 2 signes\n  Jackpot de 1000000 €\n  5 numéros et 2 signes gagnants.", screen);
				Assert.Contains("Rang 12\n  0 numéro + 2 signes\n  1 grille gratuite", screen);
				// Waits until every live object named Image holds a RawImage texture, meaning each
				// prize row's image has loaded.
				Assert.True(game.Host.RunUntil(() => GameHost.Live().All(go => go.name != "Image" || go.GetComponent<RawImage>().texture != null), 10));
			}
		}

		[Fact]
		public void MyPrizesListsTheDrawOnceAndClaimsWithACompleteProfile()
		{
			using (var game = DrawSoon(8))
			{
				game.Do("click MenuMyGains");
				Assert.True(game.WaitFor("Vous n'avez pas de gain pour le moment"), game.Screen);
				GridManager.Instance.ClearCache();
				// Replaces the history with two closed draws without grids, for a request of two
				// from offset 0; a full page leaves the history open for more, so My Gains is
				// expected to show ButtonMore.
				GridManager.Instance.HandleHistory(Page(DrawJson(8, "N", "") + "," + DrawJson(7, "N", "")), 0, 2);
				GridManager.Instance.History.ForEach(d => d.IsOpened = true);
				Assert.Contains("<ButtonMore", game.Do("key escape", "click MenuMyGains"));
				game.Do("key escape");
				// Against the result these grids score 4 numbers + 1 sign, 3 + 2, 0 + 2 and 1 + 2.
				Play(game, 1, 2, 3, 4, 6, 1, 3);
				Play(game, 1, 2, 3, 7, 8, 1, 2);
				Play(game, 10, 11, 12, 13, 14, 1, 2);
				Play(game, 1, 11, 12, 13, 14, 1, 2);
				game.Do("click ButtonReturn", "click MenuWatchDraw");
				Assert.True(game.WaitFor("== GetPrizePopup", 200), game.Screen);
				// Three prize rows, each with a Voir button; the same text must appear again in My
				// Gains after the draw.
				string rows = "Bon d'achat de 50 €\n  <ButtonPrize: Voir>\n  100 € en cash\n  <ButtonPrize: Voir>\n  3 parties supplémentaires\n";
				Assert.Contains(rows, game.Do("click ButtonConfirm", "wait 1"));
				AwaitDrawEnd(game, "key escape");
				GridManager.Instance.HistoryLoadStep = 1;
				game.Do("click MenuMyGains");
				Assert.True(game.WaitFor("Voir plus"), game.Screen);
				// Exactly one Tirage du heading is expected, with the three rows from the popup
				// under it.
				Assert.Equal(1, Count(game.Screen, "Tirage du"));
				Assert.Contains(rows, game.Screen);
				game.Do("click ButtonMore");
				Assert.True(game.Host.RunUntil(() => !game.Screen.Contains("Voir plus"), 10), game.Screen);

				game.Do("click ButtonPrize");
				// With the profile still incomplete, the prize button leads to a prompt whose Ok
				// opens MyProfileScreen.
				Assert.Contains("== MyProfileScreen", game.Do("click ButtonOk"));
				ProfileManager profile = ProfileManager.Instance;
				// Fills the profile fields directly on ProfileManager, so the next claim finds a
				// complete profile.
				profile.LastName = profile.FirstName = profile.Address = profile.City = profile.Country = "X";
				profile.Email = "x@example.com";
				profile.BirthDate = "1990-01-01";
				profile.ZipCode = profile.Phone = "75000";
				Assert.Contains("== MyPrizesScreen", game.Do("key escape", "click ButtonCancel", "wait 1"));
				game.Do("click ButtonPrize");
				Assert.Contains("== PrizeDetailsPopup\n  100 € en cash", game.Screen);
				game.Do("click ButtonClaim");
				Assert.True(game.WaitFor("Valable jusqu'au"), game.Screen);
				// The claim is expected to show an expiry and an eight-character code drawn from A
				// to Z and 2 to 9.
				Assert.Matches("\n  [A-Z2-9]{8}\n", game.Screen);
				Assert.Contains("ForceReloadHistory", game.Log.ToString());
			}
		}

		[Fact]
		public void WinnersAreLoadedOnceADrawFromTheServer()
		{
			using (var game = DrawSoon())
			{
				Play(game, 1, 2, 3, 4, 5, 1, 3);
				game.Do("click ButtonReturn", "click MenuWinners");
				Assert.True(game.WaitFor("Aucun gagnant pour le moment"), game.Screen);
				AwaitDrawEnd(game, "key escape");
				game.Do("click MenuWinners");
				Assert.True(game.WaitFor("10000 € en cash"), game.Screen);
				Assert.Contains("Joueur 1", game.Screen);
				Assert.Contains("10000 € en cash", game.Do("key escape", "click MenuWinners"));
				// Two /gain requests in all: one for the list before the draw, one after it, and
				// the third visit reuses the list already loaded.
				Assert.Equal(2, Count(game.Log.ToString(), "/gain"));
			}
		}

		static string Page(string draws)
		{
			return "{\"drawArr\":[" + draws + "]}";
		}

		static string DrawJson(int id, string open, string grids)
		{
			// Builds one history draw whose result is always 1 2 3 4 5 with signs 1 2; openFlg Y
			// marks a draw still open, which HandleHistory leaves out.
			return "{\"id\":\"" + id + "\",\"dt\":\"2026-12-05 20:00:00\",\"openFlg\":\"" + open + "\",\"balls\":[1,2,3,4,5],\"zodiacs\":[1,2],\"grids\":[" + grids + "]}";
		}

		static string GridJson(int rank, string claim)
		{
			// Builds a won grid whose prize has this rank, prizeId 100 + rank and prizeQty equal
			// to rank; a non-empty claim, starting with a comma, adds gain fields inside the prize
			// object.
			return "{\"balls\":[1,2,3,4,6],\"zodiacs\":[1,3],\"prize\":{\"rank\":" + rank + ",\"prizeId\":" + (100 + rank) + ",\"label\":\"Lot {0}\",\"desc\":\"d\",\"cat\":\"coupon\",\"prizeQty\":" + rank + ",\"imgUrl\":\"\"" + claim + "}}";
		}

		[Fact]
		public void HandleHistorySkipsOpenDrawsAndSortsPrizesKeepingTheirClaim()
		{
			// Resets the statics itself because this test starts no GameSession.
			GameSession.ResetStatics(typeof(GridManager).Assembly);
			GridManager grids = GridManager.Instance;
			string claimed = ",\"gainStatus\":\"opened\",\"gainId\":42,\"gainCode\":\"CODE42\",\"expirationDate\":\"2027-01-31 00:00:00\",\"claimMethod\":\"Par la poste\"";
			// Three draws are requested from offset 0: open draw 9 is dropped, so History holds 8
			// and 7, and HistoryCompleted is expected to stay false.
			grids.HandleHistory(Page(DrawJson(9, "Y", "") + "," + DrawJson(8, "N", GridJson(9, "") + "," + GridJson(5, claimed)) + "," + DrawJson(7, "N", "")), 0, 3);

			Assert.Equal(new[] { 8, 7 }, grids.History.Select(d => d.Id));
			Assert.False(grids.HistoryCompleted);
			Prize[] prizes = grids.History[0].Prizes.ToArray();
			// Draw 8's prizes arrive as ranks 9 then 5 and come out sorted by rank; the rank 5
			// prize keeps every claim field plus its draw id 8, while the unclaimed one has no
			// code and its ClaimDesc falls back to the prize desc "d".
			Assert.Equal(new[] { 5, 9 }, prizes.Select(p => p.Rank));
			Assert.Equal(new object[] { 42, "CODE42", "2027-01-31 00:00:00", "Par la poste", "opened", 8 },
				new object[] { prizes[0].RefId, prizes[0].RefCode, prizes[0].DtExpire, prizes[0].ClaimDesc, prizes[0].Status, prizes[0].DrawId });
			Assert.Null(prizes[1].RefCode);
			Assert.Equal("d", prizes[1].ClaimDesc);
		}

		[Fact]
		public void PrizeHandleDataKeepsWhatTheReplyLeavesEmpty()
		{
			var prize = new Prize(5, "105", "Lot", "d", "coupon", 1, "") { RefCode = "OLD", DtExpire = "2027-01-01" };
			// An empty value and an absent key both keep the old value, and a non-empty one
			// replaces it: NEW replaces OLD while the empty date keeps 2027-01-01, and the second
			// reply, without gainCode, keeps NEW.
			prize.HandleData("{\"gainCode\":\"NEW\",\"expirationDate\":\"\"}");
			Assert.Equal(new[] { "NEW", "2027-01-01" }, new[] { prize.RefCode, prize.DtExpire });
			prize.HandleData("{\"expirationDate\":\"2027-02-01\"}");
			Assert.Equal(new[] { "NEW", "2027-02-01" }, new[] { prize.RefCode, prize.DtExpire });
		}
	}
}
