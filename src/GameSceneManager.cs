/*
 * Runs screen navigation for the game scene. Start subscribes to the scene's home screen and quick
 * menu, then shows home. Each other screen is instantiated from a prefab by ShowScreen, stored in
 * currentScreen, and has its events wired back to the Show methods here. The home screen stays in
 * the scene and is only switched on and off. A prefab screen is destroyed when the next one
 * replaces it, unless it is kept as a back screen. Playing a grid goes through OnScreenPlay, the
 * pick screen, OnValidateGrid and then StoreGridCallback.
 */
using SynoRel;
using Calvovo.Managers;
using Calvovo.Panels;
using Calvovo.Popups;
using Calvovo.Screens;
using Telmetro.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameSceneManager : AppSceneManager
{
	[Serializable]
	public class Panels
	{
		public QuickMenuPanel quickMenuPanel;
	}

	[Serializable]
	public class Screens
	{
		public WelcomeScreen welcomeScreen;

		public HomeScreen homeScreen;
	}

	[Serializable]
	public class ScreenPrefabs
	{
		public GameObject pickScreenPrefab;

		public GameObject congratulationsScreenPrefab;

		public GameObject myPrizesScreenPrefab;

		public GameObject myProfileScreenPrefab;

		public GameObject watchDrawWaitingScreenPrefab;

		public GameObject watchDrawLiveScreenPrefab;

		public GameObject myGridsScreenPrefab;

		public GameObject prizesScreenPrefab;

		public GameObject winnersScreenPrefab;

		public GameObject moreGridsScreenPrefab;
	}

	[Serializable]
	public class Popups
	{
		public ConfirmPopup confirmPopup;

		public ConfirmCancelPopup confirmCancelPopup;

		public PrizeDetailsPopup prizeDetailsPopup;

		public GetPrizePopup getPrizePopup;

		public WaitPopup waitPopup;
	}

	public Transform screenContainer;

	public Camera worldCamera;

	public Panels panels;

	public Screens screens;

	public Popups popups;

	public ScreenPrefabs screenPrefabs;

	private GameObject currentScreen;

	private List<GameObject> screenObjects;

	private MonoBehaviour previousScreen;

	public void Start()
	{
		// Only the home screen is listed here, so both ShowScreen overloads hide just that object
		// when they switch screens.
		this.screenObjects = new List<GameObject>();
		this.screenObjects.Add(this.screens.homeScreen.gameObject);
		this.screens.homeScreen.OnPlay += this.OnScreenPlay;
		this.screens.homeScreen.OnExitApp += this.OnExitApp;
		this.screens.homeScreen.OnWatchDraw += this.ShowWatchDrawWaitingScreen;
		this.panels.quickMenuPanel.OnShowHome += this.ShowHomeScreen;
		this.panels.quickMenuPanel.OnShowWatchDraw += this.ShowWatchDrawWaitingScreen;
		this.panels.quickMenuPanel.OnShowMyGrids += this.ShowMyGridsScreen;
		this.panels.quickMenuPanel.OnShowMyGains += this.ShowMyGainsScreen;
		this.panels.quickMenuPanel.OnShowPrizes += this.ShowPrizesScreen;
		this.panels.quickMenuPanel.OnShowWinners += this.ShowWinnersScreen;
		this.panels.quickMenuPanel.OnShowMoreGrids += this.ShowMoreGridsScreen;
		this.panels.quickMenuPanel.gameObject.SetActive(false);
		this.ShowHomeScreen();
	}

	public void ShowConfirmPopup(string text, Action onConfirm = null, Action onClose = null, string buttonText = null)
	{
		this.popups.confirmPopup.gameObject.SetActive(true);
		this.popups.confirmPopup.ShowPopup(text, onConfirm, onClose, buttonText);
	}

	public void ShowConfirmCancelPopup(string text, Action onConfirm = null, Action onCancel = null)
	{
		this.popups.confirmCancelPopup.gameObject.SetActive(true);
		this.popups.confirmCancelPopup.ShowPopup(text, onConfirm, onCancel);
	}

	/// <summary>
	/// OnValidateGrid overrides the 5 second default with 12 seconds while it waits for a video.
	/// </summary>
	public void ShowWaitPopup(string text, float timeToWait = 5f, Action onComplete = null, Action onCancel = null)
	{
		this.popups.waitPopup.gameObject.SetActive(true);
		this.popups.waitPopup.ShowPopup(text, timeToWait, onComplete, onCancel);
	}

	public void ShowPreviousScreen()
	{
		// The name test sends a home-screen back target through ShowHomeScreen, so the current
		// prefab screen is destroyed and the quick menu comes back. Any other back target takes
		// the place of the current prefab screen.
		if (this.previousScreen != null && this.previousScreen.name != "HomeScreen")
		{
			// The previous screen object becomes currentScreen again, so the next prefab
			// ShowScreen with destroyPreviousScreen true destroys it. The MonoBehaviour overload
			// also resets previousScreen to null.
			UnityEngine.Object.Destroy(this.currentScreen);
			this.currentScreen = this.previousScreen.gameObject;
			this.ShowScreen(this.previousScreen, null);
		}
		else
		{
			this.ShowHomeScreen();
		}
	}

	public void ShowHomeScreen()
	{
		// currentScreen is not cleared after Destroy. Once Unity has destroyed the object, its
		// bool test is false, so later checks skip it.
		if (this.currentScreen)
		{
			UnityEngine.Object.Destroy(this.currentScreen.gameObject);
		}
		this.ShowScreen(this.screens.homeScreen, null);
		// This must run after ShowScreen, because both ShowScreen overloads turn the quick menu
		// off.
		this.panels.quickMenuPanel.gameObject.SetActive(true);
	}

	public void ShowPickScreen()
	{
		TrackerManager.TrackPageview("ClickPlayGridHome");
		this.ShowScreen(this.screenPrefabs.pickScreenPrefab, true, null);
		// Each call creates a new PickScreen instance, so these handlers attach to a fresh object
		// and never stack on an old one.
		this.currentScreen.GetComponent<PickScreen>().OnValidate += this.OnValidateGrid;
		this.currentScreen.GetComponent<PickScreen>().OnBack += this.ShowHomeScreen;
	}

	public void ShowCongratulationsScreen()
	{
		this.ShowScreen(this.screenPrefabs.congratulationsScreenPrefab, true, null);
		this.currentScreen.GetComponent<CongratulationsScreen>().OnReturn += this.ShowHomeScreen;
		this.currentScreen.GetComponent<CongratulationsScreen>().OnPlay += this.OnScreenPlay;
		this.currentScreen.GetComponent<CongratulationsScreen>().OnMoreGrids += this.ShowMoreGridsScreen;
	}

	public void ShowMoreGridsScreen()
	{
		this.ShowScreen(this.screenPrefabs.moreGridsScreenPrefab, true, null);
		this.currentScreen.GetComponent<MoreGridsScreen>().OnBack += this.ShowHomeScreen;
	}

	public void ShowWinnersScreen()
	{
		this.ShowScreen(this.screenPrefabs.winnersScreenPrefab, true, null);
		this.currentScreen.GetComponent<WinnersScreen>().OnBack += this.ShowHomeScreen;
	}

	public void ShowWatchDrawLiveScreen()
	{
		StartCoroutine(this.ShowWatchDrawLiveScreenRoutine(null));
	}

	public void ShowWatchDrawReplayScreen()
	{
		// A non-null draw makes the live screen replay UserManager's last draw, while
		// ShowWatchDrawLiveScreen passes null.
		StartCoroutine(this.ShowWatchDrawLiveScreenRoutine(UserManager.Instance.LastDraw));
	}

	private IEnumerator ShowWatchDrawLiveScreenRoutine(Draw replayDraw = null)
	{
		// Destroy is deferred until the end of the frame. Waiting that frame lets currentScreen
		// test false in ShowScreen, which is why false is passed as destroyPreviousScreen.
		UnityEngine.Object.Destroy(this.currentScreen);
		yield return new WaitForEndOfFrame();
		this.ShowScreen(this.screenPrefabs.watchDrawLiveScreenPrefab, false, null);
		this.currentScreen.GetComponent<WatchDrawLiveScreen>().getPrizePopup = this.popups.getPrizePopup;
		this.currentScreen.GetComponent<WatchDrawLiveScreen>().OnBack += this.ShowHomeScreen;
		this.currentScreen.GetComponent<WatchDrawLiveScreen>().OnPrizeScreen += this.ShowMyGainsScreen;
		// ReplayDraw has to be set before StartDraw is called.
		this.currentScreen.GetComponent<WatchDrawLiveScreen>().ReplayDraw = replayDraw;
		this.currentScreen.GetComponent<WatchDrawLiveScreen>().StartDraw();
	}

	public void ShowMyProfileScreen(MonoBehaviour backScreen = null)
	{
		// A back screen is kept, hidden, for Back to show again; without one the old screen is
		// destroyed.
		this.ShowScreen(this.screenPrefabs.myProfileScreenPrefab, backScreen == null, backScreen);
		if (backScreen != null)
		{
			backScreen.gameObject.SetActive(false);
		}
		this.currentScreen.GetComponent<MyProfileScreen>().confirmPopup = this.popups.confirmPopup;
		this.currentScreen.GetComponent<MyProfileScreen>().confirmCancelPopup = this.popups.confirmCancelPopup;
		// Back goes to ShowPreviousScreen, which reshows the kept back screen, or the home screen
		// when there is none.
		this.currentScreen.GetComponent<MyProfileScreen>().OnBack += this.ShowPreviousScreen;
	}

	public void ShowWatchDrawWaitingScreen()
	{
		this.ShowScreen(this.screenPrefabs.watchDrawWaitingScreenPrefab, true, null);
		this.currentScreen.GetComponent<WatchDrawWaitingScreen>().OnBack += this.ShowHomeScreen;
		this.currentScreen.GetComponent<WatchDrawWaitingScreen>().OnPlay += this.OnScreenPlay;
		// When the waiting countdown ends, the live draw screen opens.
		this.currentScreen.GetComponent<WatchDrawWaitingScreen>().OnRemainingTimeEnd += this.ShowWatchDrawLiveScreen;
		this.currentScreen.GetComponent<WatchDrawWaitingScreen>().OnReplayLastDraw += this.ShowWatchDrawReplayScreen;
	}

	public void ShowMyGridsScreen()
	{
		this.ShowScreen(this.screenPrefabs.myGridsScreenPrefab, true, null);
		this.currentScreen.GetComponent<MyGridsScreen>().OnBack += this.ShowHomeScreen;
	}

	public void ShowMyGainsScreen()
	{
		this.ShowScreen(this.screenPrefabs.myPrizesScreenPrefab, true, null);
		this.currentScreen.GetComponent<MyPrizesScreen>().confirmPopup = this.popups.confirmPopup;
		this.currentScreen.GetComponent<MyPrizesScreen>().confirmCancelPopup = this.popups.confirmCancelPopup;
		this.currentScreen.GetComponent<MyPrizesScreen>().prizeDetailsPopup = this.popups.prizeDetailsPopup;
		this.currentScreen.GetComponent<MyPrizesScreen>().OnBack += this.ShowHomeScreen;
		this.currentScreen.GetComponent<MyPrizesScreen>().OnProfile += this.ShowMyProfileScreen;
	}

	public void ShowPrizesScreen()
	{
		this.ShowScreen(this.screenPrefabs.prizesScreenPrefab, true, null);
		this.currentScreen.GetComponent<PrizesScreen>().OnBack += this.ShowHomeScreen;
	}

	private void ShowScreen(GameObject screenPrefab, bool destroyPreviousScreen = true, MonoBehaviour backScreen = null)
	{
		// When the names match, nothing changes: previousScreen, the quick menu and the page
		// tracking are left as they were.
		if (this.currentScreen && this.currentScreen.name == screenPrefab.name)
		{
			return;
		}
		// Every shown screen overwrites the back target, so only the most recent one is kept, and
		// most callers pass null.
		this.previousScreen = backScreen;
		this.panels.quickMenuPanel.gameObject.SetActive(false);
		TrackerManager.TrackPageview(screenPrefab.name);
		foreach (GameObject screenObject in this.screenObjects)
		{
			screenObject.SetActive(false);
		}
		// The new screen is created before the old one is destroyed. With destroyPreviousScreen
		// false the old object survives, and it stays reachable only through previousScreen.
		GameObject newScreen = UnityEngine.Object.Instantiate(screenPrefab);
		newScreen.transform.SetParent(this.screenContainer);
		if (destroyPreviousScreen && this.currentScreen)
		{
			UnityEngine.Object.Destroy(this.currentScreen.gameObject);
		}
		this.currentScreen = newScreen;
	}

	/// <summary>
	/// This overload is for screens already in the scene. It activates the screen instead of
	/// instantiating it and leaves currentScreen unchanged.
	/// </summary>
	private void ShowScreen(MonoBehaviour screen, MonoBehaviour backScreen = null)
	{
		this.previousScreen = backScreen;
		this.panels.quickMenuPanel.gameObject.SetActive(false);
		TrackerManager.TrackPageview(screen.name);
		foreach (GameObject screenObject in this.screenObjects)
		{
			// Skipping the target keeps it from being turned off and then on again within the same
			// call.
			if (screenObject != screen.gameObject)
			{
				screenObject.SetActive(false);
			}
		}
		if (!screen.gameObject.activeSelf)
		{
			screen.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Creates and parents a screen without recording it in currentScreen or screenObjects.
	/// </summary>
	private void InstantiateScreen(GameObject screenPrefab)
	{
		GameObject screen = UnityEngine.Object.Instantiate(screenPrefab);
		screen.transform.SetParent(this.screenContainer);
	}

	private void OnScreenPlay(MonoBehaviour screen)
	{
		if (GridManager.Instance.ReachedMaxGrids)
		{
			// The localized max-grids text is formatted with 10. Confirming opens the more-grids
			// screen, and closing does nothing.
			this.ShowConfirmPopup(string.Format("screen.game.maxgrids".Localize(), 10.ToString()), ShowMoreGridsScreen, delegate
			{
			}, "text.moregrids".Localize());
		}
		else
		{
			this.ShowPickScreen();
		}
	}

	private void OnExitApp()
	{
		// Only confirming quits; cancelling just closes the popup.
		this.ShowConfirmCancelPopup("Voulez-vous quitter l'application ?", delegate
		{
			UnityEngine.Application.Quit();
		});
	}

	private void OnValidateGrid()
	{
		if (!this.currentScreen.GetComponent<PickScreen>().Filled)
		{
			// The instructions text is formatted with 5 and 2.
			this.ShowConfirmPopup(string.Format("screen.game.instructions".Localize(), 5, 2));
			return;
		}
		if (GridManager.Instance.ReachedMaxGrids)
		{
			this.ShowConfirmPopup(string.Format("screen.game.maxgrids".Localize(), 10.ToString()), ShowMoreGridsScreen, delegate
			{
			}, "text.moregrids".Localize());
			return;
		}
		// Every path that succeeds ends here. It stores the grid through the PickScreen, and the
		// result arrives in StoreGridCallback.
		Action onSuccess = delegate
		{
			this.currentScreen.GetComponent<PickScreen>().StoreGrid(StoreGridCallback);
		};
		// While the server reports ad-free grids left, the grid is stored without a video.
		if (ServerManager.Instance.NbNoAdGrids > 0)
		{
			onSuccess();
		}
		else
		{
			this.ShowConfirmCancelPopup("video.instructions".Localize(), delegate
			{
				// Debug mode stores the grid and skips the ad.
				if (ApiManager.Instance.DebugMode)
				{
					onSuccess();
					return;
				}
				Action showVideo = delegate
				{
					TrackerManager.TrackPageview("ShowAd");
					// The overlay covers the pick screen during the video and is hidden in the
					// callback whatever the result.
					this.currentScreen.GetComponent<PickScreen>().ShowOverlay(string.Empty);
					AdvertisementManager.Instance.ShowRewardedVideo(delegate(bool success)
					{
						this.currentScreen.GetComponent<PickScreen>().HideOverlay();
						if (success)
						{
							onSuccess();
						}
						else
						{
							this.ShowConfirmPopup("screen.game.videofail".Localize());
							// After a failed video the player gets a message and a new video
							// request is started. The grid is not stored.
							AdvertisementManager.Instance.RequestRewardedVideo();
						}
					});
				};
				// A cached video plays at once. Otherwise a video is requested while a 12 second
				// wait popup runs alongside the request.
				if (AdvertisementManager.Instance.HasCachedRewardedVideo)
				{
					showVideo();
				}
				else
				{
					AdvertisementManager.Instance.RequestRewardedVideo(delegate(bool success)
					{
						// The request callback closes any open wait popup. If no video was found,
						// confirming the popup still stores the grid.
						if (WaitPopup.Instance != null)
						{
							WaitPopup.Instance.gameObject.SetActive(false);
						}
						if (success)
						{
							showVideo();
						}
						else
						{
							this.ShowConfirmPopup("screen.game.novideo".Localize(), onSuccess);
						}
					});
					// When the wait popup completes, the request is cancelled and the player may
					// store the grid without a video. Cancelling the wait popup only cancels the
					// request.
					this.ShowWaitPopup("text.wait".Localize(), 12f, delegate
					{
						AdvertisementManager.Instance.CancelVideoRequest();
						this.ShowConfirmPopup("screen.game.novideo".Localize(), onSuccess);
					}, delegate
					{
						AdvertisementManager.Instance.CancelVideoRequest();
					});
				}
			});
		}
	}

	private void StoreGridCallback(bool success, string error)
	{
		if (success)
		{
			// After a successful store the congratulations screen replaces the pick screen, and
			// ShowScreen also destroys currentScreen.
			this.currentScreen.GetComponent<PickScreen>().Destroy();
			this.ShowCongratulationsScreen();
		}
		else
		{
			// An error code "X" shows the text for "error.X" when that key exists in the
			// localization. Otherwise it shows "error.GENERIC".
			string text = (LocalizeManager.Instance.Contains("error." + error)) ? ("error." + error).Localize() : "error.GENERIC".Localize();
			this.ShowConfirmPopup(text);
		}
	}
}
