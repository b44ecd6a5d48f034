/*
 * Checks watching the draw: the waiting countdown, a live draw joined late, a replay of the past
 * draw, and DrawManager's scoring and saving when driven directly. Played starts a session whose
 * fixed result and single no-ad credit let a first grid be stored without a video. It returns on
 * the congratulations screen, and the caller disposes of it. DrawSeven loads game data for draw 7
 * and draws seven spheres so each check starts from a finished draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Calvovo.Managers;
using Xunit;

namespace Tests
{
	public class WatchDrawTests
	{
		static readonly string[] PlayFirstNumbersAndSigns = { "click ButtonPlay", "click Number1", "click Number2", "click Number3", "click Number4", "click Number5", "click Sign1", "click Sign2", "click ButtonValidate" };

		static GameSession Played(int[] result)
		{
			var game = new GameSession(s => { s.FirstDrawDelaySeconds = 5; s.NbNoAdGrids = 1; s.FixedResult = result; });
			game.Do(PlayFirstNumbersAndSigns);
			Assert.True(game.WaitFor("== CongratulationsScreen"), game.Screen);
			return game;
		}

		[Fact]
		public void WaitingScreenCountsDownAndOpensTheLiveDrawOnceAtZero()
		{
			using (var game = new GameSession(s => s.FirstDrawDelaySeconds = 5))
			{
				string waiting = game.Do("click ButtonWatchDraw");
				// The draw is 5 seconds away, so the countdown reads 1 to 6 seconds and no replay
				// is offered.
				Assert.Matches("00:00:0[1-6]", waiting);
				Assert.DoesNotContain("ButtonReplay", waiting);
				Assert.Contains("== PickScreen", game.Do("click ButtonPlay"));
				game.Do("click ButtonBack", "click ButtonWatchDraw");
				Assert.True(game.WaitFor("== WatchDrawLiveScreen", 60), game.Screen);
				int mark = game.Log.ToString().Length;
				// With the server stopped after the live screen opens, the next-draw request
				// fails. Eight more seconds must not track the live screen a second time.
				game.Server.Dispose();
				Assert.True(game.Host.RunUntil(() => game.Log.ToString().Substring(mark).Contains("NextDraw in"), 10), game.Log.ToString());
				game.Host.Run(8);
				Assert.Single(Regex.Matches(game.Log.ToString(), "TrackPageview\\(\\) WatchDrawLiveScreen"));
			}
		}

		[Fact]
		public void LiveDrawJoinedLateCatchesUpAndEndsOnTheJackpotThatOpensMyPrizes()
		{
			using (GameSession game = Played(new[] { 1, 2, 3, 4, 5, 1, 2 }))
			{
				DateTime start = ServerManager.Instance.DrawTime;
				// Waits until 2.5 seconds into the draw, so the live screen has to catch up on
				// spheres already drawn, which the log shows as delta.
				game.Host.RunUntil(() => DateTime.Now > start.AddSeconds(2.5), 60);
				game.Do("click ButtonReturn", "click ButtonWatchDraw");
				Assert.True(game.WaitFor("Grilles en jeu : 1", 10), game.Screen);
				Assert.True(game.WaitFor("Rang 1 !", 120), game.Log.ToString());
				Assert.Contains("delta=", game.Log.ToString());
				Assert.True(game.WaitFor("== GetPrizePopup", 20), game.Screen);
				Assert.Contains("JACKPOT !", game.Screen);
				Assert.Contains("1000000 €", game.Screen);
				Assert.Contains("Grilles gagnantes : 1", game.Screen);
				Assert.True(game.WaitFor("Fin du tirage", 1), game.Screen);
				// A live draw with a winning grid ends by clearing the game data and saving the
				// draw with one rank 1 prize.
				Assert.Null(ServerManager.Instance.GameData);
				Assert.Equal(1, DrawManager.Instance.SavedDraw.Prizes.Single().Rank);
				Assert.Contains("== MyPrizesScreen", game.Do("click ButtonConfirm"));

				ProfileManager profile = ProfileManager.Instance;
				// With every profile field filled the claim goes through. The voucher shows an
				// 8-character code of capital letters and the digits 2 to 9.
				profile.LastName = profile.FirstName = profile.Address = profile.City = profile.Country = profile.BirthDate = profile.ZipCode = profile.Phone = "X";
				profile.Email = "x@example.com";
				Assert.True(game.WaitFor("<ButtonPrize"), game.Screen);
				game.Do("click ButtonPrize", "click ButtonClaim");
				Assert.True(game.WaitFor("Valable jusqu'au"), game.Screen + game.Log);
				Assert.Matches("\n  [A-Z2-9]{8}\n", game.Screen);
			}
		}

		[Fact]
		public void ReplayOfThePastDrawScoresThePlayersGridAndSavesNothing()
		{
			// Numbers 1, 2 and 3 match the played grid, but signs 5 and 6 do not. The replay
			// scores that grid, saves no draw and keeps the game data.
			using (GameSession game = Played(new[] { 1, 2, 3, 10, 11, 5, 6 }))
			{
				Assert.True(game.Host.RunUntil(() => game.Server.CurrentDrawId == 2, 120));
				game.Do("click ButtonReturn", "click ButtonWatchDraw");
				Assert.True(game.WaitFor("ButtonReplay"), game.Screen);
				string replay = game.Do("click ButtonReplay");
				Assert.Contains("Rediffusion", replay);
				Assert.Contains("Grilles en jeu : 1", replay);
				Assert.True(game.WaitFor("== GetPrizePopup", 150), game.Screen);
				Assert.Contains("3 parties supplémentaires", game.Screen);
				Assert.Contains("Grilles gagnantes : 1", game.Screen);
				Assert.Null(DrawManager.Instance.SavedDraw);
				Assert.NotNull(ServerManager.Instance.GameData);
				Assert.Contains("== HomeScreen", game.Do("click ButtonConfirm"));
			}
		}

		[Fact]
		public void APartDrawnResultCountsEachSphereOutInItsOwnPart()
		{
			// The grid has numbers 6, 11, 12, 13 and 14 and signs 6 and 3. Against the partial
			// result 6, 3, both spheres are numbers, so only 6 scores: (1,0). With six spheres the
			// sixth, 6, is a sign and scores too: (1,1). HasElement's flag selects signs when true
			// and numbers when false.
			var grid = new Grid(new[] { 6, 11, 12, 13, 14, 6, 3 });
			grid.CompareTo(new Grid(new[] { 6, 3 }), out int balls, out int zodiacs);
			Assert.Equal((1, 0), (balls, zodiacs));
			grid.CompareTo(new Grid(new[] { 6, 3, 20, 21, 22, 6 }), out balls, out zodiacs);
			Assert.Equal((1, 1), (balls, zodiacs));
			Assert.False(grid.HasElement(3, false));
			Assert.True(grid.HasElement(3, true));
			Assert.False(grid.HasElement(11, true));
		}

		[Fact]
		public void TheSeventhSphereEndsTheDrawAndSavesOnlyALiveDrawWithGrids()
		{
			GameSession.ResetStatics(typeof(DrawManager).Assembly);
			UnityEngine.PlayerPrefs.FilePath = null;
			var played = new List<Grid> { new Grid(new[] { 1, 2, 3, 4, 5, 1, 2 }) { DrawId = 7 } };
			var past = new Draw(6, "2030-01-01 20:00:00") { Grid = new Grid(new[] { 1, 2, 3, 4, 5, 1, 2 }) };

			DrawManager draw = DrawSeven(played, null);
			// An eighth call returns 0 because the draw ends at seven spheres. The live draw with
			// a grid is saved under id 7, and the game data is cleared.
			Assert.Equal(0, draw.DrawNextBall());
			Assert.Equal(7, draw.CurrentDraw.Count());
			Assert.Equal(7, draw.SavedDraw.Id);
			Assert.Null(ServerManager.Instance.GameData);

			// With no grids nothing is saved, and the game data still ends up null.
			Assert.Null(DrawSeven(new List<Grid>(), null).SavedDraw);
			Assert.Null(ServerManager.Instance.GameData);

			// In replay, SaveDraw saves nothing and the game data is kept.
			draw = DrawSeven(played, past);
			draw.SaveDraw();
			Assert.Null(draw.SavedDraw);
			Assert.NotNull(ServerManager.Instance.GameData);
		}

		/// <summary>
		/// Loads game data for draw 7, resets the manager and optionally enters replay. It then
		/// draws seven of the eight queued spheres, each of which must return nonzero.
		/// </summary>
		static DrawManager DrawSeven(List<Grid> grids, Draw replay)
		{
			ServerManager.Instance.HandleGameData("{\"drawId\":7,\"drawTime\":\"2030-01-05 20:00:00\",\"jackpot\":1,\"nbMaxGrids\":10,\"nbNoAdGrids\":0,\"prizeArr\":[]}");
			DrawManager draw = DrawManager.Instance;
			draw.Reset();
			draw.CurrentDraw = new Grid { DrawId = 7 };
			if (replay != null) draw.Replay(replay);
			draw.PlayerGrids = grids;
			draw.BallsToDraw = new List<int> { 1, 2, 3, 4, 5, 1, 2, 3 };
			for (int i = 0; i < 7; i++) Assert.NotEqual(0, draw.DrawNextBall());
			return draw;
		}
	}
}
