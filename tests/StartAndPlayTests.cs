/*
 * Checks the start of the game and grid play by acting on the screen through GameSession. It
 * covers starts from the cache, the popups for status replies, the rules for picking and storing a
 * grid, with or without an ad credit or a video, server errors, the grid limit and the offers
 * screen. The last test drives ServerManager and GridManager directly, after resetting their
 * statics, to check grid length and the per-draw caches.
 */
using System.Linq;
using Calvovo.Managers;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class StartAndPlayTests
	{
		/// <summary>
		/// Returns the log written after a length taken earlier, so checks see only one restart's
		/// lines.
		/// </summary>
		static string Since(GameSession game, int mark) { return game.Log.ToString().Substring(mark); }

		/// <summary>
		/// Fills a random grid, waits a second, validates, then runs any extra actions given.
		/// </summary>
		static void StoreRandomGrid(GameSession game, params string[] then)
		{
			game.Do(new[] { "click ButtonRandom", "wait 1", "click ButtonValidate" }.Concat(then).ToArray());
		}

		[Fact]
		public void SecondStartComesFromCacheAndABadStatusStopsAtItsPopup()
		{
			using (var game = new GameSession())
			{
				int mark = game.Log.ToString().Length;
				// A second start on the same preferences takes the login from the cache and makes
				// no /boot call.
				game.Restart();
				Assert.Contains("Login fetched from cache", Since(game, mark));
				Assert.DoesNotContain("/boot", Since(game, mark));
				Assert.Contains("1 000 000 €", game.Screen);

				game.Server.Settings.Status = "STATUS_MAINTENANCE";
				// Restart(false) is used because maintenance stops short of the home screen.
				// Switching to an outdated version before retrying turns the popup into an update
				// one that opens the store page.
				game.Restart(false);
				Assert.True(game.WaitFor("en maintenance"), game.Screen);
				Assert.Contains("<ButtonConfirm: Réessayer>", game.Screen);
				game.Server.Settings.Status = "STATUS_VERSION_OUTDATED";
				game.Do("click ButtonConfirm");
				Assert.True(game.WaitFor("<ButtonConfirm: Mettre à jour>"), game.Screen);
				Assert.Contains("== WelcomeScreen", game.Do("click ButtonConfirm"));
				Assert.Contains("play.google.com", Application.lastOpenedURL);
				Assert.Contains("Une nouvelle version", game.Screen);
			}
		}

		[Fact]
		public void PickingRefusesASixthNumberAndAFullGridIsStoredWithANoAdCredit()
		{
			using (var game = new GameSession(s => s.NbNoAdGrids = 1))
			{
				// The single no-ad credit shows as x1 on the pick screen.
				Assert.Contains("x1", game.Do("click ButtonPlay"));
				// The sixth number is refused: it stays unmarked, and two signs are still needed.
				string screen = game.Do("click Number1", "click Number2", "click Number3", "click Number4", "click Number5", "click Number6");
				Assert.Contains("Encore 2 signes", screen);
				Assert.Contains("<Number6: 6>", screen);
				// Clicking 5 again unselects it.
				Assert.Contains("Encore 1 numéro et 1 signe", game.Do("click Number5", "click Sign3"));
				Assert.Contains("Choisissez 5 numéros et 2 signes", game.Do("click ButtonValidate"));
				// Validating an incomplete grid shows what is needed. Random fills the rest around
				// the earlier picks, checked on 1, 4 and sign 3. Clear then removes every mark.
				screen = game.Do("click ButtonConfirm", "click ButtonRandom", "wait 1");
				Assert.Contains("validez-la", screen);
				foreach (string kept in new[] { "<Number1: 1 *>", "<Number4: 4 *>", "<Sign3: Gémeaux *>" }) Assert.Contains(kept, screen);
				screen = game.Do("click ButtonClear");
				Assert.Contains("Choisissez 5", screen);
				Assert.DoesNotContain(" *>", screen);

				StoreRandomGrid(game);
				Assert.True(game.WaitFor("== CongratulationsScreen"), game.Screen);
				// Storing the grid uses up the credit.
				Assert.Equal(0, ServerManager.Instance.NbNoAdGrids);
				Assert.Contains("== MoreGridsScreen", game.Do("click ButtonMoreGrids"));
			}
		}

		[Fact]
		public void WithoutCreditAGridIsStoredAfterTheVideoOrAfterNoVideoIsConfirmed()
		{
			using (var game = new GameSession())
			{
				game.Do("click ButtonPlay");
				StoreRandomGrid(game, "click ButtonOk");
				Assert.True(game.WaitFor("== CongratulationsScreen"), game.Screen);
				// With no credit, OK plays a rewarded video before the grid is stored.
				Assert.Contains("ShowRewardedVideo() watched=True", game.Log.ToString());

				// With no video available the player is told, and the grid is stored after
				// confirming. Both grids are counted and cached in one preference joined by #.
				RewardedVideoNetwork.HasFill = false;
				Assert.Contains("== PickScreen", game.Do("click ButtonPlay"));
				StoreRandomGrid(game, "click ButtonOk");
				Assert.True(game.WaitFor("Aucune vidéo"), game.Screen);
				Assert.Contains("WaitPopup - ShowPopup()", game.Log.ToString());
				game.Do("click ButtonConfirm");
				Assert.True(game.WaitFor("== CongratulationsScreen"), game.Screen);
				Assert.Equal(2, ServerManager.Instance.NbPlayedGrids);
				Assert.Equal(2, PlayerPrefs.GetString("CurrentGrids").Split('#').Length);
				Assert.Contains("== HomeScreen", game.Do("click ButtonReturn"));
			}
		}

		[Fact]
		public void AServerErrorShowsItsOwnTextAnUnknownOneTheGenericTextAndTheCreditIsKept()
		{
			using (var game = new GameSession(s => s.NbNoAdGrids = 1))
			{
				// A limit of 0 makes the server refuse with its own text. With the server stopped,
				// the generic text shows and the credit stays at 1.
				game.Server.Settings.NbMaxGrids = 0;
				game.Do("click ButtonPlay");
				StoreRandomGrid(game);
				Assert.True(game.WaitFor("déjà joué le nombre maximum"), game.Screen);
				game.Do("click ButtonConfirm");
				game.Server.Dispose();
				StoreRandomGrid(game);
				Assert.True(game.WaitFor("Une erreur est survenue"), game.Screen);
				Assert.Equal(1, ServerManager.Instance.NbNoAdGrids);
			}
		}

		[Fact]
		public void AtTheGridLimitPlayAndValidateShowThePopupThatOpensMoreGrids()
		{
			using (var game = new GameSession(s => { s.NbMaxGrids = 1; s.NbNoAdGrids = 1; }))
			{
				game.Do("click ButtonPlay", "click ButtonRandom", "wait 1");
				// Setting the played count to the limit by hand brings up the limit popup on
				// Validate. Setting it back to 0 lets the grid be stored.
				ServerManager.Instance.NbPlayedGrids = 1;
				Assert.Contains("Vous avez joué vos", game.Do("click ButtonValidate"));
				ServerManager.Instance.NbPlayedGrids = 0;
				game.Do("click ButtonClose");
				StoreRandomGrid(game);
				Assert.True(game.WaitFor("== CongratulationsScreen"), game.Screen);
				// At the limit, Play shows the popup with a more-grids button. After escaping from
				// that screen, Play shows the popup again rather than the pick screen.
				Assert.Contains("<ButtonConfirm: Plus de grilles>", game.Do("click ButtonPlay"));
				Assert.Contains("== MoreGridsScreen", game.Do("click ButtonConfirm"));
				game.Do("key escape", "click ButtonPlay");
				Assert.Contains("Vous avez joué vos", game.Screen);
				Assert.DoesNotContain("== PickScreen", game.Screen);
			}
		}

		[Fact]
		public void MoreGridsShowsTheIncentivisedOfferThenTheDailyOnesConfirmsTheirViewsAndOpensTheirLinks()
		{
			using (var game = new GameSession())
			{
				game.Do("click MenuMoreGrids");
				// The first visit shows the incentivised offer with its icon loaded. Its view
				// confirmation is not logged yet when the text appears, only some time later.
				Assert.True(game.WaitFor("+2 grilles offertes"), game.Screen);
				Assert.NotNull(GameHost.Find<RawImage>("Icon").texture);
				string confirm = "url=" + game.Server.Url + "/ads/confirm?id=";
				Assert.DoesNotContain(confirm, game.Log.ToString());
				Assert.True(game.Host.RunUntil(() => game.Log.ToString().Contains(confirm + "incent1"), 10));
				game.Do("click ButtonAction");
				Assert.EndsWith("id=incent1", Application.lastOpenedURL);

				game.Do("key escape", "click MenuMoreGrids");
				// A later visit shows the daily offers. Each view is confirmed and all icons get
				// textures. Clicking one opens its link.
				Assert.True(game.WaitFor("Les offres du jour"), game.Screen);
				Assert.Contains("<DailyApp3: Recettes Faciles>", game.Screen);
				Assert.True(game.Host.RunUntil(() => game.Log.ToString().Contains(confirm + "daily3")
					&& GameHost.Live().Where(go => go.name == "Icon").All(go => go.GetComponent<RawImage>().texture != null), 10));
				game.Do("click DailyApp2");
				Assert.EndsWith("id=daily2", Application.lastOpenedURL);
			}
		}

		[Fact]
		public void TheStatusReplyClearsGameDataOnANewCacheVersionOrForceBoot()
		{
			using (var game = new GameSession())
			{
				// Both a new cache version alone and force boot must clear the game data and call
				// /boot on the next start.
				foreach (bool force in new[] { false, true })
				{
					game.Server.Settings.CacheVersion = 2;
					game.Server.Settings.ForceBoot = force;
					int mark = game.Log.ToString().Length;
					game.Restart();
					Assert.Contains("ClearGameData()", Since(game, mark));
					Assert.Contains("/boot", Since(game, mark));
				}
			}
		}

		[Fact]
		public void AGridNot7LongIsRefusedAndCachesHoldOnlyForTheirDraw()
		{
			Engine.Reset();
			GameSession.ResetStatics(typeof(GridManager).Assembly);
			PlayerPrefs.FilePath = null;
			const string Boot = "{\"drawId\":7,\"drawTime\":\"2030-01-05 20:00:00\",\"nbMaxGrids\":10}";
			ServerManager.Instance.HandleGameData(Boot);
			bool called = false;
			// A grid of 6 is refused before any call, so the callback never runs and the played
			// count stays 0.
			GridManager.Instance.AddGrid(new[] { 1, 2, 3, 4, 5, 6 }, (s, d) => called = true);
			Assert.False(called);
			Assert.Equal(0, ServerManager.Instance.NbPlayedGrids);

			// This grid is cached for draw 7. After a reset, loading for draw 7 restores it, while
			// draw 8 loads nothing and removes the cached key.
			GridManager.Instance.LoadFromJson("{\"gridArr\":[{\"balls\":[1,2,3,4,5],\"zodiacs\":[1,2]}]}");
			foreach (int drawId in new[] { 7, 8 })
			{
				GameSession.ResetStatics(typeof(GridManager).Assembly);
				ServerManager.Instance.HandleGameData(Boot.Replace("7", drawId.ToString()));
				GridManager.Instance.LoadFromCache();
				Assert.Equal(drawId == 7, GridManager.Instance.GridsLoaded);
				Assert.Equal(drawId == 7 ? 1 : 0, GridManager.Instance.CurrentGrids.Count);
			}
			Assert.False(PlayerPrefs.HasKey("CurrentGrids"));
			Assert.True(ServerManager.Instance.IsGameDataValid());
			// Moving the draw time into the past makes the game data invalid.
			ServerManager.Instance.GameData = Boot.Replace("2030", "2020");
			Assert.False(ServerManager.Instance.IsGameDataValid());
		}
	}
}
