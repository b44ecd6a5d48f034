using UnityEngine;
using UnityEngine.UI;
using Calvovo.Managers;

namespace Calvovo.Screens
{
	/// <summary>
	/// The persistent home screen: the jackpot, the next draw, and the play and watch buttons.
	/// </summary>
	public class HomeScreen : MonoBehaviour
	{
		public delegate void ScreenAction();

		public delegate void PlayAction(MonoBehaviour screen);

		public event PlayAction OnPlay;

		public event ScreenAction OnExitApp;

		public event ScreenAction OnWatchDraw;

		public JackpotLabel jackpotLabel;

		public Text nextDrawText;

		/// <summary>
		/// Shows what is known at once, then refreshes once fresh game data is in. Before the first
		/// login the welcome screen loads the data and calls UpdateTexts.
		/// </summary>
		public void OnEnable()
		{
			UpdateTexts();
			if (ApiManager.Instance.IsLoggedIn())
			{
				ApiManager.Instance.GetGameData(delegate(bool success, string jsonData) {
					if (this != null)
					{
						UpdateTexts();
					}
				});
			}
		}

		public void UpdateTexts()
		{
			if (jackpotLabel != null)
			{
				jackpotLabel.UpdateText();
			}
			nextDrawText.text = ServerManager.Instance.DrawTimeFullText ?? string.Empty;
		}

		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnClickExit();
			}
		}

		public void OnClickPlay()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnPlay != null)
			{
				OnPlay(this);
			}
		}

		public void OnClickWatchDraw()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnWatchDraw != null)
			{
				OnWatchDraw();
			}
		}

		public void OnClickExit()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnExitApp != null)
			{
				OnExitApp();
			}
		}
	}
}
