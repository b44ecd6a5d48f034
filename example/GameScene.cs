/*
 * Builds in code the object tree that GameSceneManager works on. First come the scene root, its
 * ApiManager and camera. Then the canvas with the home screen, welcome screen, quick menu and
 * popups. Last, a set of detached screen prefabs that the manager keeps as templates. Every
 * builder makes named children through Node, Label and Btn, stores the new components in the
 * screen scripts' fields, and hooks buttons, toggles, fields and dropdowns to those scripts'
 * handlers. Fields set through Set are found by name with reflection. The AudioManager prefab is
 * registered under a resource path before anything else, because HomeScreen loads it back from
 * that path.
 */
using System.Reflection;
using Calvovo.Managers;
using Calvovo.Panels;
using Calvovo.Popups;
using Calvovo.Screens;
using Calvovo.UI;
using Calvovo.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
	// What the game scene and its prefabs hold: the objects, their fields and the buttons wired to the screens' handlers.
	public static class GameScene
	{
		/// <summary>
		/// Entry i is the label of sign i + 1. PickScreen reads it as SignNames[i - 1] for elements
		/// 1 to 12, and as SignNames[i] for tooltips 0 to 11, so it must keep exactly twelve
		/// entries in this order.
		/// </summary>
		static readonly string[] SignNames = { "Bélier", "Taureau", "Gémeaux", "Cancer", "Lion", "Vierge", "Balance", "Scorpion", "Sagittaire", "Capricorne", "Verseau", "Poissons" };

		/// <summary>
		/// Returns the scene root, and GameHost.Start registers it under "Game". The order matters:
		/// Resources.Register must run before HomeScreen(...) below, because that builder loads
		/// "Prefabs/AudioManager" to hook up its sound toggles.
		/// </summary>
		public static GameObject Build(string serverUrl)
		{
			Resources.Register("Prefabs/AudioManager", AudioManagerPrefab());

			GameObject scene = Engine.Prefab("Game");
			ApiManager api = Node("ApiManager", scene.transform).AddComponent<ApiManager>();
			// Both gateways of each kind get the same URL, so whichever one the ApiManager picks
			// reaches the given server.
			api.phpGatewayProd = api.phpGatewayDev = serverUrl;
			api.nodeGatewayProd = api.nodeGatewayDev = serverUrl;
			Camera camera = Node("Main Camera", scene.transform).AddComponent<Camera>();

			GameObject canvas = Node("Canvas", scene.transform);
			GameSceneManager manager = canvas.AddComponent<GameSceneManager>();
			manager.Canvas = canvas.AddComponent<Canvas>();
			manager.worldCamera = camera;
			manager.screenContainer = Node("Screens", canvas.transform).transform;
			// The home screen hangs directly under the canvas, not under the Screens container,
			// and it starts inactive because HomeScreen passes false to Node.
			manager.screens = new GameSceneManager.Screens { homeScreen = HomeScreen(canvas.transform) };
			manager.panels = new GameSceneManager.Panels { quickMenuPanel = QuickMenu(canvas.transform) };
			// The welcome screen is the only screen built active, so at start the visible tree
			// holds its "Chargement..." text and the quick menu.
			manager.screens.welcomeScreen = Node("WelcomeScreen", canvas.transform).AddComponent<WelcomeScreen>();
			Label(manager.screens.welcomeScreen.transform, "Text", "Chargement...");
			Transform popups = Node("Popups", canvas.transform).transform;
			// All five popups sit under one Popups node, and each is created inactive.
			manager.popups = new GameSceneManager.Popups
			{
				getPrizePopup = GetPrizePopup(popups),
				prizeDetailsPopup = PrizeDetailsPopup(popups),
				confirmCancelPopup = ConfirmCancelPopup(popups),
				waitPopup = WaitPopup(popups),
				confirmPopup = ConfirmPopup(popups)
			};
			// These come from Engine.Prefab and are not parented into the scene. They are
			// templates for the manager, so they never show up in GameHost.Live until something
			// places a copy in the scene.
			manager.screenPrefabs = new GameSceneManager.ScreenPrefabs
			{
				pickScreenPrefab = PickScreen(),
				congratulationsScreenPrefab = CongratulationsScreen(),
				myPrizesScreenPrefab = MyPrizesScreen(),
				myProfileScreenPrefab = MyProfileScreen(),
				watchDrawWaitingScreenPrefab = WatchDrawWaitingScreen(),
				watchDrawLiveScreenPrefab = WatchDrawLiveScreen(),
				myGridsScreenPrefab = MyGridsScreen(),
				prizesScreenPrefab = PrizesScreen(),
				winnersScreenPrefab = WinnersScreen(),
				moreGridsScreenPrefab = MoreGridsScreen()
			};
			return scene;
		}

		/// <summary>
		/// Decides by the type name of each MonoBehaviour on the object. A name that ends in
		/// "Screen", "Popup" or "Panel", or is exactly "NativeAdView", counts. For example,
		/// HomeScreen, QuickMenuPanel and WaitPopup all return true. An object with no
		/// MonoBehaviour returns false. GameHost.Screen uses this to start a "== name" heading.
		/// </summary>
		public static bool IsPanel(GameObject go)
		{
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				string type = mb.GetType().Name;
				if (type.EndsWith("Screen") || type.EndsWith("Popup") || type.EndsWith("Panel") || type == "NativeAdView") return true;
			}
			return false;
		}

		static GameObject AudioManagerPrefab()
		{
			// The AudioManager lives on its own prefab object and is reached through Resources
			// under "Prefabs/AudioManager".
			GameObject prefab = Engine.Prefab("AudioManager");
			AudioManager audio = prefab.AddComponent<AudioManager>();
			audio.soundtrack = Clip("soundtrack");
			audio.audioInterface = new AudioManager.AudioInterface { button = Clip("button"), buttonPick = Clip("buttonPick"), buttonPickReverse = Clip("buttonPickReverse"), wrongButton = Clip("wrongButton"), randomize = Clip("randomize"), clear = Clip("clear"), wait = Clip("wait") };
			audio.audioWatchDraw = new AudioManager.AudioWatchDraw { correctNumber1 = Clip("correctNumber1"), correctNumber2 = Clip("correctNumber2"), prize = Clip("prize"), jackpot = Clip("jackpot") };
			// The misc jackpot sound loads Sounds/jackpotMisc, which is a different resource from
			// the Sounds/jackpot used in the watch-draw set.
			audio.audioMisc = new AudioManager.AudioMisc { draw = Clip("draw"), placeBet = Clip("placeBet"), jackpot = Clip("jackpotMisc") };
			return prefab;
		}

		static AudioClip Clip(string name)
		{
			// Maps a short name to a resource path; for example, Clip("wait") loads "Sounds/wait".
			return Resources.Load<AudioClip>("Sounds/" + name);
		}

		static HomeScreen HomeScreen(Transform parent)
		{
			// Created inactive, so none of its children show in GameHost.Live until the manager
			// activates the home screen.
			GameObject go = Node("HomeScreen", parent, false);
			HomeScreen home = go.AddComponent<HomeScreen>();
			Label(go.transform, "Title", "Le tirage de la semaine");
			Text jackpot = Label(go.transform, "Jackpot");
			// The jackpot label is a Text object that also carries a JackpotLabel component on the
			// same object.
			home.jackpotLabel = jackpot.gameObject.AddComponent<JackpotLabel>();
			home.nextDrawText = Label(go.transform, "NextDraw");
			// Each handler is a delegate bound to this home instance, so clicks reach the
			// component just added and not another HomeScreen.
			Btn(go.transform, "ButtonPlay", "Jouer", home.OnClickPlay);
			Btn(go.transform, "ButtonWatchDraw", "Voir le tirage", home.OnClickWatchDraw);
			Btn(go.transform, "ButtonExit", "Quitter", home.OnClickExit);
			// The scene cannot hold the AudioManager made at run time: its toggles point at the prefab.
			AudioManager audio = Resources.Load<GameObject>("Prefabs/AudioManager").GetComponent<AudioManager>();
			// The toggle starts on when the prefab's volume is not zero. Its listener comes from
			// SoundToggle.
			SoundToggle(go.transform, "ToggleMusic", "Musique", audio.SoundTrackVolume != 0, audio.MuteSoundtrack);
			SoundToggle(go.transform, "ToggleSounds", "Effets sonores", audio.SoundEffectsVolume != 0, audio.MuteSoundEffects);
			return home;
		}

		static void SoundToggle(Transform parent, string name, string label, bool on, UnityAction mute)
		{
			Toggle toggle = Node(name, parent).AddComponent<Toggle>();
			Label(toggle.transform, "Label", label);
			toggle.isOn = on;
			// The new value is ignored: every change simply calls the given mute action.
			toggle.onValueChanged.AddListener(value => mute());
		}

		static QuickMenuPanel QuickMenu(Transform parent)
		{
			// Unlike the screens and popups, the quick menu is built active.
			GameObject go = Node("QuickMenuPanel", parent);
			QuickMenuPanel menu = go.AddComponent<QuickMenuPanel>();
			Btn(go.transform, "MenuHome", "Accueil", menu.OnClickHome);
			Btn(go.transform, "MenuWatchDraw", "Tirage", menu.OnClickWatchDraw);
			Btn(go.transform, "MenuMyGrids", "Mes grilles", menu.OnClickMyGrids);
			Btn(go.transform, "MenuMyGains", "Mes gains", menu.OnClickMyGains);
			Btn(go.transform, "MenuPrizes", "Les lots", menu.OnClickPrizes);
			Btn(go.transform, "MenuWinners", "Les gagnants", menu.OnClickWinners);
			Btn(go.transform, "MenuMoreGrids", "Plus de grilles", menu.OnClickMoreGrids);
			return menu;
		}

		static ConfirmPopup ConfirmPopup(Transform parent)
		{
			GameObject go = Node("ConfirmPopup", parent, false);
			ConfirmPopup popup = go.AddComponent<ConfirmPopup>();
			popup.textMessage = Label(go.transform, "Message");
			// Keeps the Text that Btn created inside the confirm button, so the popup can change
			// that button's caption. The true argument also finds it when the popup is inactive,
			// which it is here.
			popup.textButton = Btn(go.transform, "ButtonConfirm", "OK", popup.OnClickConfirm).GetComponentInChildren<Text>(true);
			Btn(go.transform, "ButtonClose", "X", popup.OnClickClose);
			return popup;
		}

		static ConfirmCancelPopup ConfirmCancelPopup(Transform parent)
		{
			GameObject go = Node("ConfirmCancelPopup", parent, false);
			ConfirmCancelPopup popup = go.AddComponent<ConfirmCancelPopup>();
			popup.textMessage = Label(go.transform, "Message");
			Btn(go.transform, "ButtonOk", "OK", popup.OnClickOk);
			Btn(go.transform, "ButtonCancel", "Annuler", popup.OnClickCancel);
			return popup;
		}

		static WaitPopup WaitPopup(Transform parent)
		{
			GameObject go = Node("WaitPopup", parent, false);
			WaitPopup popup = go.AddComponent<WaitPopup>();
			popup.textMessage = Label(go.transform, "Message");
			popup.textTime = Label(go.transform, "Time");
			Btn(go.transform, "ButtonCancel", "Annuler", popup.OnClickCancel);
			return popup;
		}

		static GetPrizePopup GetPrizePopup(Transform parent)
		{
			GameObject go = Node("GetPrizePopup", parent, false);
			GetPrizePopup popup = go.AddComponent<GetPrizePopup>();
			popup.textTitle = Label(go.transform, "Title");
			popup.textMessage = Label(go.transform, "Message");
			// The jackpot box is the label object itself, so the popup shows or hides it as a
			// whole.
			popup.jackpotBox = Label(go.transform, "JackpotBox", "JACKPOT !").gameObject;
			Btn(go.transform, "ButtonConfirm", "OK", popup.OnClickConfirm);
			return popup;
		}

		static PrizeDetailsPopup PrizeDetailsPopup(Transform parent)
		{
			GameObject go = Node("PrizeDetailsPopup", parent, false);
			PrizeDetailsPopup popup = go.AddComponent<PrizeDetailsPopup>();
			popup.textLabel = Label(go.transform, "Label");
			popup.textDesc = Label(go.transform, "Desc");
			popup.textClaim = Label(go.transform, "Claim");
			popup.image = Node("Image", go.transform).AddComponent<RawImage>();
			// CodeBox groups the code and expiry labels, so the popup can show or hide both at
			// once.
			popup.codeBox = Node("CodeBox", go.transform);
			popup.textCode = Label(popup.codeBox.transform, "Code");
			popup.textExpire = Label(popup.codeBox.transform, "Expire");
			popup.claimButton = Btn(go.transform, "ButtonClaim", "Récupérer mon lot", popup.OnClickClaim);
			Btn(go.transform, "ButtonClose", "Fermer", popup.OnClickClose);
			return popup;
		}

		static GameObject PickScreen()
		{
			GameObject go = Engine.Prefab("PickScreen");
			PickScreen screen = go.AddComponent<PickScreen>();
			screen.titlePickNumbers = Label(go.transform, "Instructions");
			screen.elementContainer = Node("Elements", go.transform);
			// This makes 49 number elements with ids 1 to 49 and no label text, then 12 sign
			// elements with ids 1 to 12 named from SignNames. Inside an expression, the bare name
			// PickElement would mean this class's PickElement method, hence the global:: prefix to
			// reach the type.
			for (int i = 1; i <= 49; i++) PickElement(screen.elementContainer.transform, "Number" + i, i, global::PickElement.Type.Number, null);
			for (int i = 1; i <= 12; i++) PickElement(screen.elementContainer.transform, "Sign" + i, i, global::PickElement.Type.Sign, SignNames[i - 1]);
			Transform tooltips = Node("SignTooltips", go.transform).transform;
			// Tooltip i belongs to sign i + 1, and each one starts inactive.
			screen.signTooltips = new GameObject[12];
			for (int i = 0; i < 12; i++)
			{
				screen.signTooltips[i] = Label(tooltips, "Tooltip" + (i + 1), SignNames[i]).gameObject;
				screen.signTooltips[i].SetActive(false);
			}
			screen.noAdBox = Node("NoAdBox", go.transform);
			Label(screen.noAdBox.transform, "Text");
			screen.noAdCounter = Label(screen.noAdBox.transform, "Counter");
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			Btn(go.transform, "ButtonClear", "Effacer", screen.OnClickClear);
			Btn(go.transform, "ButtonRandom", "Au hasard", screen.OnClickRandom);
			Btn(go.transform, "ButtonValidate", "Valider", screen.OnClickValidate);
			// The overlay and its text start inactive.
			screen.overlay = Node("Overlay", go.transform, false);
			Label(screen.overlay.transform, "Text");
			return go;
		}

		/// <summary>
		/// Each element is its own button, and its click goes to element.OnClick. A null label
		/// becomes empty text, which GameHost.Screen skips.
		/// </summary>
		static void PickElement(Transform parent, string name, int id, PickElement.Type type, string label)
		{
			GameObject go = Node(name, parent);
			PickElement element = go.AddComponent<PickElement>();
			element.id = id;
			element.type = type;
			// The background Image is the one the element recolours. GameHost treats an Image with
			// alpha under 0.5 on an object or its parents as dimmed.
			element.background = go.AddComponent<Image>();
			element.label = Label(go.transform, "Text", label ?? string.Empty);
			go.AddComponent<Button>().onClick.AddListener(element.OnClick);
		}

		static GameObject CongratulationsScreen()
		{
			GameObject go = Engine.Prefab("CongratulationsScreen");
			CongratulationsScreen screen = go.AddComponent<CongratulationsScreen>();
			Label(go.transform, "Title", "Félicitations ! Votre grille est enregistrée.");
			Btn(go.transform, "ButtonReturn", "Retour", screen.OnClickReturn);
			Btn(go.transform, "ButtonPlay", "Jouer une autre grille", screen.OnClickPlay);
			Btn(go.transform, "ButtonMoreGrids", "Plus de grilles", screen.OnClickMoreGrids);
			return go;
		}

		static GameObject MoreGridsScreen()
		{
			GameObject go = Engine.Prefab("MoreGridsScreen");
			MoreGridsScreen screen = go.AddComponent<MoreGridsScreen>();
			Label(go.transform, "Title", "Plus de grilles");
			// Its type name makes IsPanel true, so the ad view shows as its own heading in
			// GameHost.Screen.
			GameObject adGo = Node("NativeAdView", go.transform);
			NativeAdView ad = adGo.AddComponent<NativeAdView>();
			screen.nativeAdView = ad;
			ad.placementName = "moregrids";
			ad.tabIncent = Node("TabIncent", adGo.transform);
			ad.icon = Node("Icon", ad.tabIncent.transform).AddComponent<RawImage>();
			ad.textTitle = Label(ad.tabIncent.transform, "Title");
			ad.textDesc = Label(ad.tabIncent.transform, "Desc");
			ad.textIncent = Label(ad.tabIncent.transform, "Incent");
			// The action button starts with an empty caption, so GameHost.Caption shows no ":
			// text" for it until its Text is filled.
			ad.btnAction = Btn(ad.tabIncent.transform, "ButtonAction", string.Empty, ad.OnAdClicked);
			ad.tabDaily = Node("TabDaily", adGo.transform);
			ad.textDaily = Label(ad.tabDaily.transform, "Title", "Les offres du jour");
			// The handler order must match the index order: DailyApp1 goes to OnDailyAd1Clicked,
			// and so on up to DailyApp3.
			UnityAction[] clicks = { ad.OnDailyAd1Clicked, ad.OnDailyAd2Clicked, ad.OnDailyAd3Clicked };
			ad.dailyApps = new GameObject[3];
			for (int i = 0; i < 3; i++)
			{
				ad.dailyApps[i] = Btn(ad.tabDaily.transform, "DailyApp" + (i + 1), string.Empty, clicks[i]).gameObject;
				// The Icon is added after Btn's Text child, so each daily app button has its Text
				// as child 0 and its Icon as child 1.
				Node("Icon", ad.dailyApps[i].transform).AddComponent<RawImage>();
			}
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			return go;
		}

		static GameObject WinnersScreen()
		{
			GameObject go = Engine.Prefab("WinnersScreen");
			WinnersScreen screen = go.AddComponent<WinnersScreen>();
			Label(go.transform, "Title", "Les gagnants");
			screen.infoText = Label(go.transform, "Info");
			screen.winnersParent = Node("Winners", go.transform).transform;
			// The winner row template is a detached prefab with four empty labels; WinnersScreen
			// fills copies of it under winnersParent.
			screen.winnerItemPrefab = Engine.Prefab("WinnerItem");
			foreach (string text in new[] { "TextName", "TextCity", "TextLabel", "TextDate" }) Label(screen.winnerItemPrefab.transform, text);
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			return go;
		}

		static GameObject WatchDrawWaitingScreen()
		{
			GameObject go = Engine.Prefab("WatchDrawWaitingScreen");
			WatchDrawWaitingScreen screen = go.AddComponent<WatchDrawWaitingScreen>();
			Label(go.transform, "Title", "Prochain tirage dans");
			screen.remainingTimeText = Label(go.transform, "RemainingTime");
			screen.replayButton = Btn(go.transform, "ButtonReplay", "Revoir le dernier tirage", screen.OnClickReplay).gameObject;
			Btn(go.transform, "ButtonPlay", "Jouer", screen.OnClickPlay);
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			return go;
		}

		static GameObject WatchDrawLiveScreen()
		{
			GameObject go = Engine.Prefab("WatchDrawLiveScreen");
			WatchDrawLiveScreen screen = go.AddComponent<WatchDrawLiveScreen>();
			screen.liveClip = Label(go.transform, "LiveClip", "En direct").gameObject;
			screen.replayClip = Label(go.transform, "ReplayClip", "Rediffusion").gameObject;
			screen.activeGridsText = Label(go.transform, "ActiveGrids");
			screen.winnerGridText = Label(go.transform, "WinnerGrids");
			screen.jackpotBox = Node("JackpotBox", go.transform);
			screen.jackpotBox.AddComponent<Text>();
			screen.jackpotBox.AddComponent<JackpotLabel>();
			screen.machineObject = Node("Machine", go.transform);
			screen.spawnPoint = Node("SpawnPoint", screen.machineObject.transform).transform;
			// Puts the spawn point 300 units above the machine's local origin.
			screen.spawnPoint.localPosition = new Vector3(0, 300, 0);
			screen.tube = Node("Tube", go.transform);
			screen.rowCartouche = Node("ResultFrame", go.transform);
			// The result slots are built visible, while the best-grid slots are passed hidden =
			// true and so start inactive.
			screen.grid = Slots(Node("Result", go.transform).transform, "Ball", false);
			screen.best = Slots(Node("BestGrid", go.transform).transform, "Best", true);
			screen.warningBox = Label(go.transform, "Warning", "Tirage en cours : les boules déjà sorties sont affichées").gameObject;
			screen.warningBox.SetActive(false);
			screen.videoController = Node("Video", go.transform).AddComponent<VideoController>();
			// The clip objects are labels under the VideoController itself, so activating one
			// shows its caption in GameHost.Screen.
			Transform clips = screen.videoController.transform;
			screen.videoController.numberDemoClip = Label(clips, "NumberDemo", "Présentation des numéros").gameObject;
			screen.videoController.numberDrawClip = Label(clips, "NumberDraw", "Tirage des numéros").gameObject;
			screen.videoController.signDemoClip = Label(clips, "SignDemo", "Présentation des signes").gameObject;
			screen.videoController.signDrawClip = Label(clips, "SignDraw", "Tirage des signes").gameObject;
			screen.videoController.endDemoClip = Label(clips, "EndDemo", "Fin du tirage").gameObject;
			// This is a detached sphere template that carries a MeshRenderer and a
			// SphereController.
			screen.spherePrefab = Engine.Prefab("Sphere");
			screen.spherePrefab.AddComponent<MeshRenderer>();
			screen.spherePrefab.AddComponent<SphereController>();
			screen.matchFeedbackPrefab = Engine.Prefab("MatchFeedback");
			MatchFeedback feedback = screen.matchFeedbackPrefab.AddComponent<MatchFeedback>();
			feedback.matchText = Label(feedback.transform, "Text");
			feedback.rotatingElement = Node("Rays", feedback.transform);
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			return go;
		}

		// Seven slots: five numbers (an Image with a Text) then two signs (an Image with the sign's Image inside).
		static GameObject[] Slots(Transform parent, string name, bool hidden)
		{
			var slots = new GameObject[7];
			for (int i = 0; i < 7; i++)
			{
				// The names run from name1 to name7, for example Ball1 to Ball7. Each slot is
				// active unless hidden is true.
				slots[i] = Node(name + (i + 1), parent, !hidden);
				slots[i].AddComponent<Image>();
				// Slots 5 and 6 get a "Sign" child with its own Image and no Text. That child is
				// child 0, and GridRow reads it with GetChild(0).
				if (i < 5) Label(slots[i].transform, "Text");
				else Node("Sign", slots[i].transform).AddComponent<Image>();
			}
			return slots;
		}

		static GameObject MyGridsScreen()
		{
			GameObject go = Engine.Prefab("MyGridsScreen");
			MyGridsScreen screen = go.AddComponent<MyGridsScreen>();
			Label(go.transform, "Title", "Mes grilles");
			// Set finds each field by name, so a field name that doesn't exist on MyGridsScreen
			// makes GetField return null, and the call then throws.
			Set(screen, "date", Label(go.transform, "Date"));
			Set(screen, "gridHeader", GridRow(go.transform, "WinningGrid"));
			Set(screen, "nextDrawText", Label(go.transform, "NextDraw"));
			Set(screen, "parent", Node("Grids", go.transform));
			Set(screen, "leftArrow", Btn(go.transform, "LeftArrow", "<", screen.OnClickPreviousDate).gameObject);
			Set(screen, "rightArrow", Btn(go.transform, "RightArrow", ">", screen.OnClickNextDate).gameObject);
			// The template row is built as a child of a separate detached "GridRowPrefab" object,
			// not under the screen.
			Set(screen, "gridPrefab", GridRow(Engine.Prefab("GridRowPrefab").transform, "GridRow"));
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			return go;
		}

		static GridRowController GridRow(Transform parent, string name)
		{
			// Builds one row of seven balls with a Score label. It is used both for the
			// winning-grid header and for the row template.
			GameObject go = Node(name, parent);
			GridRowController row = go.AddComponent<GridRowController>();
			GameObject[] balls = Slots(go.transform, "Ball", false);
			var numbers = new System.Collections.Generic.List<Text>();
			var signs = new System.Collections.Generic.List<Image>();
			for (int i = 0; i < 7; i++)
			{
				if (i < 5) numbers.Add(balls[i].GetComponentInChildren<Text>(true));
				else
				{
					signs.Add(balls[i].transform.GetChild(0).GetComponent<Image>());
					// For i = 5, signs[i - 5] is signs[0], just added. So balls[5] and balls[6]
					// become the inner Sign objects, while balls[0] to balls[4] stay the slot
					// objects.
					balls[i] = signs[i - 5].gameObject;
				}
			}
			// The values are List<Text>, List<Image> and List<GameObject>. If the target field has
			// another type, SetValue throws ArgumentException.
			Set(row, "numbers", numbers);
			Set(row, "signs", signs);
			Set(row, "balls", new System.Collections.Generic.List<GameObject>(balls));
			Set(row, "score", Label(go.transform, "Score"));
			return row;
		}

		static GameObject MyPrizesScreen()
		{
			GameObject go = Engine.Prefab("MyPrizesScreen");
			MyPrizesScreen screen = go.AddComponent<MyPrizesScreen>();
			Label(go.transform, "Title", "Mes gains");
			screen.prizesParent = Node("Prizes", go.transform).transform;
			screen.scrollView = (RectTransform)screen.prizesParent;
			screen.prizeTitlePrefab = Engine.Prefab("PrizeTitle");
			screen.prizeTitlePrefab.AddComponent<Text>();
			screen.prizePrefab = Engine.Prefab("PrizeItem");
			screen.prizePrefab.AddComponent<Text>();
			// This button has no handler: Btn gets null and adds no listener.
			Btn(screen.prizePrefab.transform, "ButtonPrize", "Voir", null);
			screen.noPrizePrefab = Engine.Prefab("NoPrize");
			screen.noPrizePrefab.AddComponent<Text>();
			screen.buttonMorePrefab = Engine.Prefab("ButtonMore");
			// The "Voir plus" prefab is itself the Button, with its caption as a child Text.
			screen.buttonMorePrefab.AddComponent<Button>();
			Label(screen.buttonMorePrefab.transform, "Text", "Voir plus");
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			return go;
		}

		static GameObject MyProfileScreen()
		{
			GameObject go = Engine.Prefab("MyProfileScreen");
			MyProfileScreen screen = go.AddComponent<MyProfileScreen>();
			Label(go.transform, "Title", "Mon profil");
			screen.debugUserId = Label(go.transform, "DebugUserId");
			screen.profilePicture = Node("ProfilePicture", go.transform).AddComponent<RawImage>();
			screen.facebookButton = Btn(go.transform, "ButtonFacebook", "Se connecter avec Facebook", screen.FacebookConnect);
			// Every input, dropdown and toggle of the form calls screen.CheckForm on each change,
			// through Input, Dropdown and Toggle below.
			screen.inputLastName = Input(go.transform, "InputLastName", screen);
			screen.inputFirstName = Input(go.transform, "InputFirstName", screen);
			screen.inputEmail = Input(go.transform, "InputEmail", screen);
			screen.inputAddress = Input(go.transform, "InputAddress", screen);
			screen.inputCity = Input(go.transform, "InputCity", screen);
			screen.inputCountry = Input(go.transform, "InputCountry", screen);
			screen.inputPostcode = Input(go.transform, "InputPostcode", screen);
			screen.inputPhone = Input(go.transform, "InputPhone", screen);
			screen.dropdownDay = Dropdown(go.transform, "DropdownDay", screen);
			screen.dropdownMonth = Dropdown(go.transform, "DropdownMonth", screen);
			screen.dropdownYear = Dropdown(go.transform, "DropdownYear", screen);
			screen.toggleSexM = Toggle(go.transform, "ToggleSexM", "Homme", screen);
			screen.toggleSexF = Toggle(go.transform, "ToggleSexF", "Femme", screen);
			screen.validateButton = Btn(go.transform, "ButtonValidate", "Valider", screen.OnClickValidate);
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			return go;
		}

		static InputField Input(Transform parent, string name, MyProfileScreen screen)
		{
			InputField input = Node(name, parent).AddComponent<InputField>();
			// The edited text is ignored; only the call to CheckForm matters.
			input.onEndEdit.AddListener(text => screen.CheckForm());
			return input;
		}

		static EnhancedDropdown Dropdown(Transform parent, string name, MyProfileScreen screen)
		{
			EnhancedDropdown dropdown = Node(name, parent).AddComponent<EnhancedDropdown>();
			// The caption child is what GameHost.Screen prints for a dropdown. Without it, it
			// would print the raw index.
			dropdown.captionText = Label(dropdown.transform, "Label");
			dropdown.onValueChanged.AddListener(value => screen.CheckForm());
			return dropdown;
		}

		static Toggle Toggle(Transform parent, string name, string label, MyProfileScreen screen)
		{
			Toggle toggle = Node(name, parent).AddComponent<Toggle>();
			Label(toggle.transform, "Label", label);
			toggle.onValueChanged.AddListener(on => screen.CheckForm());
			return toggle;
		}

		static GameObject PrizesScreen()
		{
			GameObject go = Engine.Prefab("PrizesScreen");
			PrizesScreen screen = go.AddComponent<PrizesScreen>();
			Label(go.transform, "Title", "Les lots");
			screen.prizesParent = Node("Prizes", go.transform).transform;
			screen.prizeItemPrefab = Engine.Prefab("PrizeItem");
			foreach (string text in new[] { "TextRank", "TextBalls", "TextTitle", "TextDesc" }) Label(screen.prizeItemPrefab.transform, text);
			Node("Image", screen.prizeItemPrefab.transform).AddComponent<RawImage>();
			Btn(go.transform, "ButtonBack", "Retour", screen.OnClickBack);
			return go;
		}

		/// <summary>
		/// An inactive node hides its whole subtree from GameHost.Live, which skips inactive
		/// objects and does not descend into them.
		/// </summary>
		static GameObject Node(string name, Transform parent, bool active = true)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent);
			go.SetActive(active);
			return go;
		}

		static Text Label(Transform parent, string name, string text = "")
		{
			Text label = Node(name, parent).AddComponent<Text>();
			label.text = text;
			return label;
		}

		static Button Btn(Transform parent, string name, string label, UnityAction onClick)
		{
			Button button = Node(name, parent).AddComponent<Button>();
			Label(button.transform, "Text", label);
			// A null onClick leaves the button without a listener; MyPrizesScreen's prize button
			// relies on this.
			if (onClick != null) button.onClick.AddListener(onClick);
			return button;
		}

		static void Set(object target, string field, object value)
		{
			// GetField searches only the runtime type of target, for public and non-public
			// instance fields. A name it can't find gives null, and SetValue on that null throws
			// NullReferenceException.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}
	}
}
