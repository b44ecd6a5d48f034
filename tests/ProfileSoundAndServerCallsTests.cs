/*
 * Drives the running game through GameSession to check the profile screen, the sound settings,
 * error reports and direct ApiManager calls against the test server. Most steps are screen actions
 * followed by running the host's loop until a text or a condition appears. The Call helper turns a
 * callback-style API call into a result in the same way. Reflection moves ApiManager's private
 * last-report time, so the once-per-minute rule is checked without waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calvovo.Managers;
using Facebook.Unity;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ProfileSoundAndServerCallsTests
	{
		/// <summary>
		/// Starts the call, then runs the host for up to 40 seconds until the callback has set ok.
		/// If that never happens, the failure message carries the whole log. The pair returned is
		/// the callback's success flag and data.
		/// </summary>
		static (bool ok, string data) Call(GameSession game, Action<ApiManager.HTTPCallbackDelegate> call)
		{
			bool? ok = null;
			string data = null;
			call((s, d) => { ok = s; data = d; });
			Assert.True(game.Host.RunUntil(() => ok.HasValue, 40), game.Log.ToString());
			return (ok.Value, data);
		}

		/// <summary>
		/// Takes the last AudioSource on the music manager whose clip has the given name. If none
		/// matches, Last throws and the test fails.
		/// </summary>
		static AudioSource Source(string clip)
		{
			return MusicManager.Instance.GetComponents<AudioSource>().Last(s => s.clip != null && s.clip.name == clip);
		}

		[Fact]
		public void MyProfileIsCheckedSavedFilledByFacebookAndReloadedFromTheCache()
		{
			// The fixed result equals the grid picked below, numbers 1 to 5 and signs 1 and 2, and
			// the draw comes after 5 seconds. Once the server's draw id passes 1, My Gains shows
			// the prize button that leads to the profile.
			using (var game = new GameSession(s => { s.FirstDrawDelaySeconds = 5; s.FixedResult = new[] { 1, 2, 3, 4, 5, 1, 2 }; }))
			{
				game.Do("click ButtonPlay", "click Number1", "click Number2", "click Number3", "click Number4", "click Number5", "click Sign1", "click Sign2", "click ButtonValidate", "click ButtonOk");
				Assert.True(game.WaitFor("== CongratulationsScreen"), game.Screen);
				Assert.True(game.Host.RunUntil(() => game.Server.CurrentDrawId > 1, 200));
				Func<string> openProfile = () => {
					game.Do("click MenuMyGains");
					Assert.True(game.WaitFor("<ButtonPrize"), game.Screen);
					return game.Do("click ButtonPrize", "click ButtonOk");
				};
				game.Do("click ButtonReturn");
				// A profile never filled shows its empty phone field marked invalid.
				Assert.Contains("InputPhone: [] (invalide)", openProfile());
				string screen = game.Do("type InputLastName Dupont", "type InputEmail marie@x");
				Assert.Contains("InputLastName: [Dupont]\n", screen);
				// An address with no dot after the @ is marked invalid, while a typed last name is
				// shown plain.
				Assert.Contains("InputEmail: [marie@x] (invalide)", screen);

				// These are set before the Facebook login. The birthday is given month first, and
				// it ends up as day 31 and year 1980 on the dropdowns, and as 31/01/1980 on the
				// server.
				FB.Profile["first_name"] = "Jeanne";
				FB.Profile["last_name"] = "Martin";
				FB.Profile["birthday"] = "01/31/1980";
				game.Do("click ButtonFacebook");
				Assert.True(game.WaitFor("Vous êtes connecté à Facebook !"), game.Screen);
				screen = game.Do("click ButtonConfirm");
				// The last name typed earlier is kept, while the empty first name is filled from
				// Facebook. The Facebook button is gone once connected.
				Assert.Contains("InputLastName: [Dupont]\n", screen);
				Assert.Contains("InputFirstName: [Jeanne]\n", screen);
				Assert.Contains("DropdownDay: [31]", screen);
				Assert.Contains("DropdownYear: [1980]", screen);
				Assert.DoesNotContain("ButtonFacebook", screen);

				// Escape with unsaved changes opens a confirmation popup instead of leaving. OK on
				// that popup saves the profile.
				Assert.Contains("== ConfirmCancelPopup", game.Do("type InputEmail jeanne@exemple.fr", "key escape"));
				game.Do("click ButtonOk");
				Assert.True(game.WaitFor("Vos coordonnées ont été mises à jour"), game.Screen);
				Assert.Contains("== MyPrizesScreen", game.Do("click ButtonConfirm"));
				Assert.DoesNotContain("== MyProfileScreen", game.Screen);
				Func<Dictionary<string, string>> fields = () => game.Server.UserFields(UserManager.Instance.UserID);
				// The update reaches the server asynchronously, so the host runs until the
				// Facebook id field shows up there.
				Assert.True(game.Host.RunUntil(() => fields().ContainsKey("fuid"), 20));
				Assert.Equal("10000000001", fields()["fuid"]);
				Assert.Equal("31/01/1980", fields()["birthDate"]);
				Assert.Equal("jeanne@exemple.fr", fields()["email"]);

				// After a restart on the same preferences file, the profile comes back from the
				// cache. With nothing changed, Validate is inactive.
				game.Restart();
				screen = openProfile();
				Assert.Contains("InputFirstName: [Jeanne]\n", screen);
				Assert.Contains("InputEmail: [jeanne@exemple.fr]\n", screen);
				Assert.Contains("DropdownMonth: [01]", screen);
				Assert.Contains("<ButtonValidate: Valider inactif>", screen);

				// With the server stopped, saving a change shows the generic error. After
				// confirming, the profile stays open with Validate active, so the change can be
				// sent again.
				game.Server.Dispose();
				game.Do("type InputCity Lyon", "click ButtonValidate");
				Assert.True(game.WaitFor("Une erreur est survenue"), game.Screen);
				screen = game.Do("click ButtonConfirm");
				Assert.Contains("== MyProfileScreen", screen);
				Assert.Contains("<ButtonValidate: Valider>", screen);
			}
		}

		[Fact]
		public void SoundPlaysClicksMusicAndEffectsAndTheMuteTogglesLastAcrossStarts()
		{
			using (var game = new GameSession(s => s.FirstDrawDelaySeconds = 1))
			{
				game.Do("click MenuWatchDraw");
				Assert.True(game.WaitFor("== WatchDrawLiveScreen"), game.Screen);
				// Opening the live draw starts the soundtrack at full volume. Leaving it with
				// escape stops the soundtrack and leaves its volume at 0.
				Assert.True(game.Host.RunUntil(() => MusicManager.Instance.GetComponent<AudioSource>().isPlaying, 5));
				AudioSource music = Source("soundtrack");
				Assert.Equal(1f, music.volume);
				game.Do("key escape");
				Assert.True(game.Host.RunUntil(() => !music.isPlaying, 5));
				Assert.Equal(0f, music.volume);

				// The second click on the same number plays the click effect and the reverse pick
				// clip at pitch 0.75.
				game.Do("click ButtonPlay", "click Number1", "click Number1");
				Assert.Contains("045605984-synth-beep-click-10", AudioCenter.Played);
				Assert.Equal(0.75f, Source("buttonPickReverse").pitch);
				Assert.Equal(1f, Source("buttonPickReverse").volume);

				// With sounds and music turned off, a pick plays at volume 0. Both settings
				// survive a restart on the same preferences.
				game.Do("key escape", "toggle ToggleSounds", "toggle ToggleMusic", "click ButtonPlay", "click Number2");
				Assert.Equal(0f, Source("buttonPick").volume);
				game.Restart();
				Assert.Contains("ToggleMusic: [ ]", game.Screen);
				Assert.Equal(0f, AudioManager.Instance.SoundTrackVolume);
				Assert.True(AudioManager.Instance.IsSoundEffectsMute);

				// ResetData brings the soundtrack back to volume 1 and unmutes the effects.
				ProfileManager.Instance.ResetData();
				Assert.Equal(1f, AudioManager.Instance.SoundTrackVolume);
				Assert.False(AudioManager.Instance.IsSoundEffectsMute);
			}
		}

		[Fact]
		public void AnErrorLoggedByTheGameIsReportedWithTheRecentLinesOncePerMinute()
		{
			using (var game = new GameSession())
			{
				// A request left over from an earlier test may have failed here first and opened the window.
				FieldInfo last = typeof(ApiManager).GetField("dtLastLogsSent", BindingFlags.Instance | BindingFlags.NonPublic);
				// Puts the private last-sent time 61 seconds back, so the next error falls outside
				// the one-minute window.
				last.SetValue(ApiManager.Instance, DateTime.Now.AddSeconds(-61));
				int sent = game.Server.ReceivedLogs.Count;
				// A throwing callback makes the game log an error. The report starts with the
				// exception and carries earlier log lines, such as the welcome screen's ready
				// line.
				ApiManager.Instance.GetNextDraw((s, d) => throw new InvalidOperationException("Boom"));
				Assert.True(game.Host.RunUntil(() => game.Server.ReceivedLogs.Count == sent + 1, 20), game.Log.ToString());
				string report = game.Server.ReceivedLogs[sent];
				Assert.StartsWith("System.InvalidOperationException: Boom", report);
				Assert.Contains("WelcomeScreen - OnReady()", report);

				// At 58 seconds the window is still shut, so "second" is not sent but stays among
				// the recent lines. At 61 seconds, "third" is sent with "second" in its body.
				last.SetValue(ApiManager.Instance, DateTime.Now.AddSeconds(-58));
				Debug.LogError("second");
				last.SetValue(ApiManager.Instance, DateTime.Now.AddSeconds(-61));
				Debug.LogError("third");
				Assert.True(game.Host.RunUntil(() => game.Server.ReceivedLogs.Count == sent + 2, 20));
				Assert.StartsWith("third", game.Server.ReceivedLogs[sent + 1]);
				Assert.Contains("[Error] second", game.Server.ReceivedLogs[sent + 1]);
			}
		}

		[Fact]
		public void CallsWithNoScreenReachTheServerAndRestartReloadsTheScene()
		{
			using (var game = new GameSession())
			{
				ApiManager api = ApiManager.Instance;
				// SendToken needs no screen, and the server records the token.
				Assert.True(Call(game, cb => api.SendToken("push-token", cb)).ok);
				Assert.Equal(new[] { "push-token" }, game.Server.PushTokens);

				game.Do("click ButtonPlay", "click ButtonRandom", "click ButtonValidate", "click ButtonOk");
				Assert.True(game.WaitFor("== CongratulationsScreen"), game.Screen);
				// After ResetGrids the server returns an empty grid list. Splitting the log on the
				// game-data line for draw 1 gives three pieces, which means it was fetched exactly
				// twice.
				Assert.True(Call(game, cb => api.ResetGrids(cb)).ok);
				Assert.Contains("\"gridArr\":[]", Call(game, cb => api.PhpPOST("/grid/getUserGrid", null, cb)).data);
				Assert.Equal(2, game.Log.ToString().Split("GetGameData : data={\"drawId\":1").Length - 1);

				Assert.Contains("\"id\":1", Call(game, cb => api.GetNextDraw(cb)).data);
				// With SimulateNoNetwork set, GetNextDraw fails with TIMEOUT. Once it is cleared,
				// the next call succeeds.
				api.SimulateNoNetwork = true;
				Assert.Equal((false, "TIMEOUT"), Call(game, cb => api.GetNextDraw(cb)));
				api.SimulateNoNetwork = false;
				Assert.True(Call(game, cb => api.GetNextDraw(cb)).ok);

				AppSceneManager before = AppSceneManager.Instance;
				// Restart reloads the scene. That gives a second welcome-screen ready line (three
				// split pieces), a new AppSceneManager instance and the home screen again.
				before.Restart();
				Assert.True(game.Host.RunUntil(() => game.Log.ToString().Split("WelcomeScreen - OnReady()").Length == 3, 20));
				Assert.NotSame(before, AppSceneManager.Instance);
				Assert.Contains("== HomeScreen", game.Screen);
			}
		}

		[Fact]
		public void ProfileRules()
		{
			var profile = new ProfileManager { LastName = "A", FirstName = "B", Email = "a.b@exemple.fr", Address = "C", BirthDate = "01/02/1990", Country = "D", City = "E", ZipCode = "F", Phone = "G" };
			// IsProfileCompleted needs every field here, and emptying only the phone makes it
			// false.
			Assert.True(profile.IsProfileCompleted());
			profile.Phone = string.Empty;
			Assert.False(profile.IsProfileCompleted());
			// Null and a domain with no dot are refused. Hyphens, dotted names, multi-part domains
			// and longer top-level domains are accepted.
			Assert.False(profile.CheckEmail("a@b"));
			Assert.False(profile.CheckEmail(null));
			Assert.True(profile.CheckEmail("jean-paul.x@mail-box.co.uk"));
			Assert.True(profile.CheckEmail("marie@exemple.info"));

			// A birth date 30 years and 20 days back gives age 30. A date with no day part gives
			// 0.
			profile.BirthDate = DateTime.Today.AddYears(-30).AddDays(-20).ToString("dd/MM/yyyy");
			Assert.Equal(30, profile.GetAge());
			profile.BirthDate = "02/1990";
			Assert.Equal(0, profile.GetAge());
		}

		[Fact]
		public void RepliesAreReadByTheirSuccessFieldAndAnExpiredSessionLogsInAgain()
		{
			using (var game = new GameSession())
			{
				ApiManager api = ApiManager.Instance;
				// The status call succeeds with its status text. Adding an invalid grid fails with
				// the server's error code. A plain GET of an HTML page counts as success.
				Assert.Equal((true, "STATUS_OK"), Call(game, cb => api.GetStatus(cb)));
				Assert.Equal((false, "INVALID_GRID"), Call(game, cb => api.PhpPOST("/grid/addUserGrid", null, cb)));
				(bool ok, string html) = Call(game, cb => api.GET("/ads/click", cb));
				Assert.True(ok && html.Contains("<h1>"));

				// A POST on a route that refuses that method fails with the HTTP reason. A gateway
				// pointed at the HTML page makes the status call fail.
				Assert.Equal((false, "Method Not Allowed"), Call(game, cb => api.PhpPOST("/draw/getCurrent", null, cb)));
				api.phpGateway = game.Server.Url + "/ads/click?path=";
				Assert.False(Call(game, cb => api.GetStatus(cb)).ok);
				api.phpGateway = game.Server.Url;

				int logins = game.Log.ToString().Split("/user/login").Length;
				// After the server forgets its sessions, the next call logs in exactly once more
				// and still returns the draw.
				game.Server.ExpireSessions();
				Assert.Contains("\"id\":1", Call(game, cb => api.GetNextDraw(cb)).data);
				Assert.Equal(logins + 1, game.Log.ToString().Split("/user/login").Length);

				// With user id 0 the update does not reach the server. After Login succeeds, it
				// arrives for user 1.
				UserManager.Instance.UserID = 0;
				api.UpdateUser(new Dictionary<string, string> { { "fuid", "42" } });
				Assert.DoesNotContain("fuid", game.Server.UserFields(1).Keys);
				Assert.True(Call(game, cb => api.Login(cb)).ok);
				Assert.True(game.Host.RunUntil(() => game.Server.UserFields(1).ContainsKey("fuid"), 20));
			}
		}
	}
}
