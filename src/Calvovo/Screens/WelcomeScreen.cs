/*
 * Runs the start-up chain in order: GetStatus, then Login, then GetGameData, each step only after
 * the previous one succeeded; OnReady then hides the screen. A failed request or maintenance shows
 * a popup whose two buttons both restart from Connect, so a retry always begins with the status
 * check again. An outdated version loops on its own popup and never logs in. Each callback first
 * checks that the screen still exists.
 */
using System;
using UnityEngine;
using Calvovo.Managers;

namespace Calvovo.Screens
{
	/// <summary>
	/// The start-up screen over the home screen: checks the server status, logs in and loads the
	/// game data with the current grids, then hides itself. A failed call offers to try again.
	/// </summary>
	public class WelcomeScreen : MonoBehaviour
	{
		public void Start()
		{
			FacebookManager.Instance.Init();
			// A cached profile is loaded before the network calls, so it is there even if they
			// fail.
			if (ProfileManager.HasCache())
			{
				ProfileManager.LoadFromCache();
			}
			Connect();
		}

		private void Connect()
		{
			Debug.Log("WelcomeScreen - Connect()");
			ApiManager.Instance.GetStatus(delegate(bool success, string status) {
				if (this == null)
				{
					return;
				}
				if (!success)
				{
					ShowNetworkError();
					return;
				}
				switch (status)
				{
				case "STATUS_MAINTENANCE":
					ShowPopup("Le jeu est en maintenance, revenez dans quelques instants !", Connect, Connect, "Réessayer");
					break;
				case "STATUS_VERSION_OUTDATED":
					ShowUpdatePopup();
					break;
				// Any other status, including ones not listed here, goes on to login.
				default:
					Login();
					break;
				}
			});
		}

		private void Login()
		{
			ApiManager.Instance.Login(delegate(bool success, string jsonData) {
				if (this == null)
				{
					return;
				}
				if (!success)
				{
					ShowNetworkError();
					return;
				}
				ApiManager.Instance.GetGameData(delegate(bool gameDataSuccess, string gameData) {
					if (this == null)
					{
						return;
					}
					if (!gameDataSuccess)
					{
						ShowNetworkError();
						return;
					}
					OnReady();
				});
			});
		}

		private void OnReady()
		{
			Debug.Log("WelcomeScreen - OnReady() userId=" + UserManager.Instance.UserID + " drawId=" + ServerManager.Instance.DrawId);
			GameSceneManager scene = AppSceneManager.GetScene<GameSceneManager>();
			// Only an active home screen is refreshed here; an inactive one updates its texts in
			// its own OnEnable.
			if (scene != null && scene.screens.homeScreen != null && scene.screens.homeScreen.gameObject.activeInHierarchy)
			{
				scene.screens.homeScreen.UpdateTexts();
			}
			gameObject.SetActive(false);
		}

		private void ShowNetworkError()
		{
			ShowPopup("Connexion au serveur impossible. Vérifiez votre connexion internet et réessayez.", Connect, Connect, "Réessayer");
		}

		/// <summary>
		/// An outdated version cannot play: the popup comes back after each press.
		/// </summary>
		private void ShowUpdatePopup()
		{
			ShowPopup("Une nouvelle version du jeu est disponible. Mettez à jour l'application pour continuer à jouer.", delegate {
				ApiManager.Instance.GotoAppStore();
				ShowUpdatePopup();
			}, ShowUpdatePopup, "Mettre à jour");
		}

		private void ShowPopup(string text, Action onConfirm, Action onClose, string buttonText)
		{
			GameSceneManager scene = AppSceneManager.GetScene<GameSceneManager>();
			if (scene == null)
			{
				// Without a game scene the popup is not shown, and the start-up chain stops here.
				Debug.LogWarning("WelcomeScreen - ShowPopup() no game scene for: " + text);
				return;
			}
			scene.ShowConfirmPopup(text, onConfirm, onClose, buttonText);
		}
	}
}
