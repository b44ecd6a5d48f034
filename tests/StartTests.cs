/*
 * Opens each quick-menu entry from the home screen. It checks that the entry leaves home and that
 * escape after a second returns there. The log must then hold no exception.
 */
using GameServer;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void QuickMenuOpensEachScreenAndEscapeComesBack()
		{
			using (var game = new GameSession())
			{
				Assert.Contains("1 000 000 €", game.Screen);
				Assert.Contains("Prochain tirage le", game.Screen);
				foreach (string entry in new[] { "MenuWatchDraw", "MenuMyGrids", "MenuMyGains", "MenuPrizes", "MenuWinners", "MenuMoreGrids" })
				{
					Assert.DoesNotContain("== HomeScreen", game.Do("click " + entry));
					Assert.Contains("== HomeScreen", game.Do("wait 1", "key escape", "wait 0.5"));
				}
				Assert.False(game.Log.ToString().Contains("Exception"), game.Log.ToString());
			}
		}
	}
}
