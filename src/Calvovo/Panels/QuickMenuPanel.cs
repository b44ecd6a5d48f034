/*
 * Turns each menu button click into a click sound plus the matching event; the listeners decide
 * which screen to show.
 */
using UnityEngine;

namespace Calvovo.Panels
{
	/// <summary>
	/// The menu bar shown over the home screen; each button raises the event of its screen.
	/// </summary>
	public class QuickMenuPanel : MonoBehaviour
	{
		/// <summary>
		/// All seven events share this parameterless shape, so Raise can take any of them.
		/// </summary>
		public delegate void MenuAction();

		public event MenuAction OnShowHome;

		public event MenuAction OnShowWatchDraw;

		public event MenuAction OnShowMyGrids;

		public event MenuAction OnShowMyGains;

		public event MenuAction OnShowPrizes;

		public event MenuAction OnShowWinners;

		public event MenuAction OnShowMoreGrids;

		public void OnClickHome()
		{
			Raise(OnShowHome);
		}

		public void OnClickWatchDraw()
		{
			Raise(OnShowWatchDraw);
		}

		public void OnClickMyGrids()
		{
			Raise(OnShowMyGrids);
		}

		public void OnClickMyGains()
		{
			Raise(OnShowMyGains);
		}

		public void OnClickPrizes()
		{
			Raise(OnShowPrizes);
		}

		public void OnClickWinners()
		{
			Raise(OnShowWinners);
		}

		public void OnClickMoreGrids()
		{
			Raise(OnShowMoreGrids);
		}

		private void Raise(MenuAction action)
		{
			// The sound plays even when nobody listens to the event.
			AudioManager.Instance.PlayClickSound();
			if (action != null)
			{
				action();
			}
		}
	}
}
