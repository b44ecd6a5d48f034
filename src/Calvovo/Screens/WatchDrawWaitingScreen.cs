using System;
using UnityEngine;
using UnityEngine.UI;
using Calvovo.Managers;

namespace Calvovo.Screens
{
	/// <summary>
	/// Counts down to the next draw and raises OnRemainingTimeEnd once when it is due. The replay
	/// button shows only when a past draw with a result is in the history.
	/// </summary>
	public class WatchDrawWaitingScreen : MonoBehaviour
	{
		public delegate void ScreenAction();

		public delegate void PlayAction(MonoBehaviour screen);

		public event ScreenAction OnBack;

		public event PlayAction OnPlay;

		public event ScreenAction OnRemainingTimeEnd;

		public event ScreenAction OnReplayLastDraw;

		public Text remainingTimeText;

		public GameObject replayButton;

		private bool gameDataLoaded;

		private bool remainingTimeEnded;

		void OnEnable()
		{
			gameDataLoaded = false;
			remainingTimeEnded = false;
			UpdateReplayButton();
			UpdateRemainingTime();
			// The countdown may end only on fresh data, so a stale draw time never opens the live
			// draw.
			ApiManager.Instance.GetGameData(delegate(bool success, string jsonData) {
				if (this == null)
				{
					return;
				}
				Debug.Log("WatchDrawWaitingScreen - OnEnable() game data success=" + success + " drawTime=" + ServerManager.Instance.DrawTime);
				gameDataLoaded = success;
				// A new draw in the game data drops the loaded history, so the first page is asked
				// for after it.
				ApiManager.Instance.GetHistory(delegate(bool success2, string jsonData2) {
					if (this == null)
					{
						return;
					}
					UpdateReplayButton();
				}, 0, GridManager.Instance.HistoryLoadStep);
			});
		}

		void UpdateReplayButton()
		{
			replayButton.SetActive(UserManager.Instance.LastDraw != null);
		}

		/// <summary>
		/// Returns the seconds left, rounded up, so the text reads 00:00:00 only when the draw is
		/// due.
		/// </summary>
		int UpdateRemainingTime()
		{
			TimeSpan left = ServerManager.Instance.DrawTime - DateTime.Now;
			int seconds = (left.TotalSeconds > 0) ? (int)Math.Ceiling(left.TotalSeconds) : 0;
			TimeSpan shown = TimeSpan.FromSeconds(seconds);
			string text = string.Format("{0:00}:{1:00}:{2:00}", shown.Hours, shown.Minutes, shown.Seconds);
			if (shown.Days > 0)
			{
				text = shown.Days + "j " + text;
			}
			remainingTimeText.text = text;
			return seconds;
		}

		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnClickBack();
				return;
			}
			int seconds = UpdateRemainingTime();
			if (gameDataLoaded && seconds == 0 && !remainingTimeEnded)
			{
				remainingTimeEnded = true;
				Debug.Log("WatchDrawWaitingScreen - Update() remaining time ended");
				if (OnRemainingTimeEnd != null)
				{
					OnRemainingTimeEnd();
				}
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

		public void OnClickReplay()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnReplayLastDraw != null)
			{
				OnReplayLastDraw();
			}
		}

		public void OnClickBack()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnBack != null)
			{
				OnBack();
			}
		}
	}
}
