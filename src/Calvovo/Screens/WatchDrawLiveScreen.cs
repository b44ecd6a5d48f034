/*
 * Plays a live or replayed draw. StartDraw resets DrawManager, chooses the player grids, destroys
 * earlier spheres and starts the intro coroutines; StartLive then polls DrawManager through
 * LiveUpdate, and each reply in OnLiveUpdated draws the next ball and schedules another poll until
 * 7 are drawn, after which ShowResult opens the prize popup. Separately, Update compares the
 * number of drawn balls with the number of spheres and launches one falling sphere per frame while
 * the draw is ahead; when a sphere stops, its icon is set and, if there is a best grid, match
 * feedback, sounds and the winner count are refreshed. The first five balls are numbers, later
 * ones signs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Calvovo.Managers;
using Calvovo.Popups;

namespace Calvovo.Screens
{
	public class WatchDrawLiveScreen : MonoBehaviour
	{
		public delegate void PrizeScreenAction();

		public delegate void ScreenAction();

		public event ScreenAction OnBack;

		public event ScreenAction OnPrizeScreen;

		public Text activeGridsText;

		public Text winnerGridText;

		public Transform spawnPoint;

		public GameObject matchFeedbackPrefab;

		public GameObject jackpotBox;

		public GameObject spherePrefab;

		public GameObject machineObject;

		public GameObject liveClip;

		public GameObject replayClip;

		/// <summary>
		/// Icon slots for the drawn balls, filled by SetIcon in draw order; the first five show
		/// numbers, later ones sign sprites.
		/// </summary>
		public GameObject[] grid;

		/// <summary>
		/// Icons of DrawManager's best grid; matched entries are opaque, the rest faded.
		/// </summary>
		public GameObject[] best;

		public GetPrizePopup getPrizePopup;

		public GameObject warningBox;

		public Draw ReplayDraw;

		public GameObject rowCartouche;

		public GameObject tube;

		public VideoController videoController;

		/// <summary>
		/// Spheres in draw order; their count is what Update and LaunchBall compare with the draw,
		/// and from index 5 on they are signs.
		/// </summary>
		private List<GameObject> balls;

		/// <summary>
		/// Local positions of the resting row, used modulo 5 so signs reuse the first slots, e.g.
		/// ball index 6 lands at slot 1.
		/// </summary>
		private Vector3[] BALL_END_POSITIONS = new Vector3[]{
			new Vector3(-608,-312),
			new Vector3(-348,-237),
			new Vector3(-87,-168),
			new Vector3(175,-100),
			new Vector3(441,-48),
		};


		private int bestRank; // the best matches in a grid

		private int bestNbBalls; // the best count of numbers

		private Camera gameCamera;

		public void StartDraw()
		{
			StartMusic();

			gameCamera = AppSceneManager.GetScene<GameSceneManager>().worldCamera;

			DrawManager.Instance.Reset();
			DrawManager.Instance.CurrentDraw = new Grid();
			// A non-null ReplayDraw selects replay mode and grids are looked up by its Id; live
			// mode looks them up with id 0.
			if (ReplayDraw != null) 
			{
				liveClip.SetActive (false);
				replayClip.SetActive (true);

				//draw all the balls of the replayed draw
				DrawManager.Instance.Replay (ReplayDraw);

				//Set the replayed grids
				if (GridManager.Instance.History != null && GridManager.Instance.History.Count > 0) 
				{
					//some grids were played
					DrawManager.Instance.PlayerGrids = GridManager.Instance.GetGrids (ReplayDraw.Id);
				} 
				else 
				{
					DrawManager.Instance.PlayerGrids = new List<Grid>();
				}
			} 
			else 
			{
				liveClip.SetActive (true);
				replayClip.SetActive (false);
				//set the live grids
				DrawManager.Instance.PlayerGrids = GridManager.Instance.GetGrids (0);
			}

			// Guarantees a list, since its Count is read below and by the match tracking.
			if (DrawManager.Instance.PlayerGrids == null) 
			{
				DrawManager.Instance.PlayerGrids = new List<Grid>();
			}

			// reset props
			bestRank = 18;
			bestNbBalls = 0;

			jackpotBox.SetActive (false);
			tube.SetActive (false);
			rowCartouche.SetActive (false);

			RectTransform canvasRect = (RectTransform)this.gameObject.transform;

			// Width is height times the camera aspect, e.g. height 1080 at 16:9 gives 1920.
			canvasRect.sizeDelta = new Vector2 (canvasRect.sizeDelta.y * gameCamera.aspect, canvasRect.sizeDelta.y);

			for (int i = 0; i < grid.Length; i++) 
			{
				grid [i].SetActive (false);
				best [i].SetActive (false);
			}
			// This sets global gravity, affecting every rigidbody in the scene, not just these
			// spheres.
			Physics.gravity = new Vector3 (0, -1000, 0);

			activeGridsText.text = string.Format("screen.watchdraw.activegrids".Localize(), DrawManager.Instance.PlayerGrids.Count);

			winnerGridText.text = string.Format("screen.watchdraw.winnergrids".Localize(), 0);

			// Spheres from an earlier run are destroyed so StartDraw can be called again.
			if (balls == null) 
			{
				balls = new List<GameObject>();
			} 
			else 
			{
				for (var i = 0; i < balls.Count; i++) 
				{
					GameObject.Destroy (balls [i]);
				}
				balls.Clear ();
			}

			// The number demo starts at once; polling starts 1.8 seconds later in StartLive.
			StartCoroutine(StartNumberDemo ());
			StartCoroutine (StartLive());
		}

		IEnumerator StartLive()
		{
			yield return new WaitForSeconds (1.8f);
			jackpotBox.SetActive (true);
			LiveUpdate ();
		}

		void LiveUpdate () 
		{
			DrawManager.Instance.LiveUpdate (OnLiveUpdated);
		}

		void OnLiveUpdated ()
		{
			float delay = DrawManager.Instance.NextBallDelay;
			// Counts the balls DrawManager has beyond those already drawn locally.
			int delta = DrawManager.Instance.BallsToDraw.Count - DrawManager.Instance.CurrentDraw.Count ();

			// More than one behind, e.g. 4 to draw with 1 drawn gives delta 3: all 3 are drawn and
			// their spheres created at once in end position, so balls.Count keeps up and Update
			// launches none for them; the number demo shows while fewer than 5 are to draw,
			// otherwise the sign demo.
			if (delta > 1) 
			{
				Debug.Log ("delta=" + delta);
				for (var i = 0; i < delta; i++) 
				{
					int val = DrawManager.Instance.DrawNextBall ();			
					LaunchBall (val, null, true);
				}
				if (DrawManager.Instance.BallsToDraw.Count < 5) 
				{
					StartCoroutine (StartNumberDemo (0));
				}
				else
				{
					videoController.Reset (2);
					StartCoroutine (StartSignDemo (0));
				}
				FillBestGrid ();
				HideBalls();
				tube.SetActive (false);
				// force warning if not enough balls on signs 
				if (balls.Count < 7) 
				{
					warningBox.SetActive (true);
				}
			}
			// Update launches a falling sphere whenever CurrentDraw.Count exceeds balls.Count.
			DrawManager.Instance.DrawNextBall ();	
			// Below 7 drawn, the next poll waits the server's delay but at least 3 seconds, e.g.
			// delay 1 waits 3; after the 5th ball the sign demo plays 5 seconds later only when
			// the delay exceeds 10.
			if (DrawManager.Instance.CurrentDraw.Count () < 7) 
			{
				Debug.Log ("LiveUpdate count=" + DrawManager.Instance.CurrentDraw.Count () + " delay=" + delay);
				if (DrawManager.Instance.CurrentDraw.Count () == 5 && delay > 10) 
				{
					StartCoroutine (StartSignDemo (5));
				}
				StartCoroutine (NextDraw (Mathf.Max(delay, 3)));
			} 
			else
			{
				StartCoroutine (ShowResult());
			}

		}

		IEnumerator NextDraw (float time) 
		{
			Debug.Log ("NextDraw in "+time+"s");
			yield return new WaitForSeconds (time);
			LiveUpdate ();
		}

		IEnumerator StartSignDemo (float time = 0) 
		{
			yield return new WaitForSeconds (time);
			Debug.Log ("StartSignDemo");
			HideBalls ();
			tube.SetActive (false);
			videoController.ShowSignDemo ();
		}

		IEnumerator StartNumberDemo (float time = 0) 
		{
			yield return new WaitForSeconds (time);
			Debug.Log ("StartNumberDemo");
			HideBalls ();
			tube.SetActive (false);
			videoController.ShowNumberDemo ();
		}

		IEnumerator StartEndDemo (float time = 0) 
		{
			yield return new WaitForSeconds (time);
			Debug.Log ("StartEndDemo");
			HideBalls ();
			tube.SetActive (false);
			videoController.ShowEndDemo ();
		}

		void StartMusic()
		{
			StartCoroutine (StartMusicRoutine ());
		}

		IEnumerator StartMusicRoutine()
		{
			yield return new WaitForSeconds (1);
			AudioManager.Instance.PlayMusic (AudioManager.Instance.soundtrack, true);
			AudioManager.Instance.FadeMusic (1, 3);
		}

		/// <summary>
		/// Fades the music back down that StartMusicRoutine faded up.
		/// </summary>
		public void OnDisable()
		{
			AudioManager.Instance.FadeMusic (0, 3);
		}

		/// <summary>
		/// index is the 1-based ball position: up to 5 it writes the number, above 5 it loads the
		/// sprite named id - 1 into the last child Image, e.g. sign id 3 loads
		/// "Textures/UI/signs/2"; the icon grows from zero to full size over 0.3 seconds.
		/// </summary>
		void SetIcon(GameObject g, int id, int index, bool bSound = true)
		{
			g.SetActive (true);
			g.transform.localScale = Vector3.zero;
			if (bSound) 
			{
				AudioManager.Instance.PlaySound (AudioManager.Instance.audioMisc.draw, 0f, true);
			}
			iTween.ScaleTo (g, iTween.Hash ("scale", Vector3.one, "isLocal", true, "time", 0.3f, "easeType", iTween.EaseType.easeOutQuad));
			if (index > 5) 
			{
				Image[] images = g.GetComponentsInChildren<Image> ();
				images [images.Length - 1].sprite = Resources.Load<Sprite> ("Textures/UI/signs/" + (id - 1));
			} 
			else 
			{
				g.GetComponentInChildren<Text> ().text = id + string.Empty;
			}
		}

		void FillBestGrid()
		{
			if (DrawManager.Instance.BestGrid == null) 
			{
				return;
			}

			for (var i = 0; i < best.Length; i++) 
			{
				best [i].SetActive (true);
				// Entries 0 to 4 are numbers and 5 on are signs, hence the flag; unmatched entries
				// drop to 0.2 alpha.
				bool match = DrawManager.Instance.CurrentDraw.HasElement (DrawManager.Instance.BestGrid.GetElement (i), i >= 5);
				best [i].GetComponent<Image> ().color = new Color (best [i].GetComponent<Image> ().color.r, best [i].GetComponent<Image> ().color.g, best [i].GetComponent<Image> ().color.b, match ? 1 : 0.2f);
				int v = DrawManager.Instance.BestGrid.GetElement (i);
				if (i >= 5) 
				{
					Image[] images = best [i].GetComponentsInChildren<Image> ();
					images [images.Length - 1].sprite = Resources.Load<Sprite> ("Textures/UI/signs/" + (v-1));
				} 
				else 
				{
					best [i].GetComponentInChildren<Text> ().text = v + string.Empty;
				}
			}
		}

		GameObject CreateBall(int id, bool isSign)
		{
			GameObject go = GameObject.Instantiate (spherePrefab);
			// Scale is read before SetParent and restored after it, because reparenting keeps the
			// world size.
			Vector3 scale = go.transform.localScale;
		
			go.transform.SetParent (machineObject.transform);
			go.transform.localScale = scale;
			go.transform.localEulerAngles = new Vector3(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360));

			MeshRenderer rend = go.GetComponent<MeshRenderer>();
			// Reading material gives this renderer its own instance, so setting mainTexture
			// changes only this ball.
			Material mat = rend.material;


			int textureId = id;


			// Numbers map to id - 1 and signs to id + 48, e.g. number 1 reads texture 0 and sign 1
			// reads texture 49.
			if (isSign)
			{
				// signs starts at 48
				textureId += 48;
			}
			else
			{
				// balls starts at 0
				textureId--;
			}
			mat.mainTexture = SphereTexturesManager.Instance.GetTexture (textureId);
			return go;
		}

		void PositionBallAtStart(GameObject ball)
		{
			ball.transform.localPosition = spawnPoint.localPosition;
		}

		void PositionBallAtEnd(GameObject ball, int index)
		{
			ball.transform.localPosition = BALL_END_POSITIONS [index%5];
		}
	
		public void LaunchBall(int id, Action onStop = null, bool endPosition = false)
		{
			Debug.Log("LaunchBall "+id);

			// The count is taken before adding, so the sixth sphere and later are signs.
			GameObject go = CreateBall(id, balls.Count >= 5);
			balls.Add(go);
			// The catch-up path places and freezes the sphere at once and sets its icon silently;
			// otherwise the sphere falls from spawnPoint and its icon appears when
			// SphereController raises OnStop.
			if (endPosition) 
			{
				SetIcon (grid [balls.Count-1], id, balls.Count, false);
				PositionBallAtEnd(go, balls.Count-1);
				go.GetComponent<SphereController> ().Freeze ();
			} 
			else 
			{
				warningBox.SetActive (false);
				PositionBallAtStart(go);
				// Copied so the closure keeps this ball's position even if more balls are added
				// before it stops.
				int count = balls.Count;
				go.GetComponent<SphereController>().OnStop += delegate {
					SetIcon (grid [count-1], id, count, true);
					if(onStop != null)
					{
						onStop();
					}
				};
			}
		}

		public void ShowMatchFeedback(int rank, string label = null)
		{
			GameObject go = GameObject.Instantiate (matchFeedbackPrefab);
			go.transform.SetParent (transform);
			go.transform.localPosition = Vector3.zero;
			MatchFeedback feedback = go.GetComponent<MatchFeedback> ();
			// Rank 0 or a null label leaves the prefab's own value.
			if (rank > 0) {
				feedback.PrizeRank = rank;
			}
			if (label != null) {
				feedback.TextLabel = label;
			}
		}

		public void Update()
		{
			if (Input.GetKeyDown (KeyCode.Escape)) 
			{
				OnClickBack ();	
			}
			if (DrawManager.Instance == null) 
			{
				return;
			}
			if (DrawManager.Instance.CurrentDraw == null) 
			{
				return;	
			}
			if (balls == null) 
			{
				return;
			}


			// At most one sphere is launched per frame, e.g. 3 drawn and 2 spheres launches
			// SphereIds[2].
			if (DrawManager.Instance.CurrentDraw.Count () > balls.Count) 
			{
				for (var i = 0; i < balls.Count; i++) 
				{
					balls [i].SetActive (true);
				}
				if (DrawManager.Instance.CurrentDraw.Count () <= 5) 
				{
					videoController.ShowNumberDraw ();
				} 
				else 
				{
					videoController.ShowSignDraw ();
				}
				tube.SetActive (true);
				rowCartouche.SetActive (true);
				bool isSign = balls.Count >= 5;
				int id = DrawManager.Instance.CurrentDraw.SphereIds [balls.Count];
				// For a sign, the five number spheres just reactivated above are hidden again.
				if (isSign && balls [0].activeInHierarchy) 
				{
					for (var i = 0; i < 5; i++) 
					{
						balls [i].SetActive (false);
					}
				}
				Action onStop = null;
				// Both flags are fixed at launch, before the fields are updated; bestRank inside
				// the callback is read when the sphere stops.
				bool newBestMatches = DrawManager.Instance.BestRank < bestRank;
				bool newBestNbBalls = DrawManager.Instance.NbBalls > bestNbBalls;


				bestRank = DrawManager.Instance.BestRank;
				bestNbBalls = DrawManager.Instance.NbBalls;

				Debug.Log ("newBestMatches="+bestRank);
				Debug.Log ("newBestNbBalls="+bestNbBalls);


				if (DrawManager.Instance.BestGrid != null)
				{
					onStop = delegate {
						FillBestGrid();
						if(newBestMatches || newBestNbBalls)
						{
							// Rank feedback appears only for ranks within the prize list, e.g.
							// rank 3 with 5 prizes; otherwise a label shows when more balls
							// matched, worded by whether at most 5 spheres exist at stop time.
							if(newBestMatches && bestRank <= ServerManager.Instance.Prizes.Count)
							{
								ShowMatchFeedback(bestRank);
							}
							else
							{
								if(newBestNbBalls)
								{
									ShowMatchFeedback(0, (balls.Count <= 5) ?"Bon numéro":"Bon signe");
								}
							}
							// Ranks above 1 play one of two sounds, each about half the time; rank
							// 1 plays both jackpot sounds.
							if(bestRank>1)
							{
								if(UnityEngine.Random.Range(0, 1f) > 0.5f)
								{
									AudioManager.Instance.PlaySound(AudioManager.Instance.audioWatchDraw.correctNumber1, 0f, true);
								}
								else
								{
									AudioManager.Instance.PlaySound(AudioManager.Instance.audioWatchDraw.correctNumber2, 0f, true);
								}
							}
							else
							{
								AudioManager.Instance.PlaySound(AudioManager.Instance.audioMisc.jackpot, 0f, true);
								AudioManager.Instance.PlaySound(AudioManager.Instance.audioWatchDraw.jackpot, 0f, true);
							}
						}
						winnerGridText.text = string.Format("screen.watchdraw.winnergrids".Localize(), DrawManager.Instance.WinningGrids.Count);
					};
				}
				LaunchBall (id, onStop);
			}
		}

		private void HideBalls()
		{
			for (var i = 0; i < balls.Count; i++) 
			{
				balls [i].SetActive (false);
			}
		}

		IEnumerator ShowResult()
		{
			Debug.Log ("ShowResult in 8 secondes ");
			yield return new WaitForSeconds (8);
			warningBox.SetActive (false);
			StartCoroutine (StartEndDemo ());
			rowCartouche.SetActive (true);
			// find prizes
			int freeGrids;
			float cash;
			List<Prize> prizes;
			bool jackpot;
			DrawManager.Instance.GetPrizes (out freeGrids, out cash, out prizes, out jackpot);
			Debug.Log("Free grids = "+freeGrids);
			Debug.Log("Cash = "+cash);
			Debug.Log("Prizes = "+prizes.Count);
			getPrizePopup.gameObject.SetActive (true);
			// With any prize or cash, the popup leads to the prize screen; otherwise it runs the
			// back handler.
			if (prizes.Count > 0 || cash > 0f) 
			{
				getPrizePopup.ShowPopup (freeGrids, cash, prizes, jackpot, OnConfirm);
			} 
			else 
			{
				getPrizePopup.ShowPopup (freeGrids, cash, prizes, jackpot, OnClickBack);
			}
		}

		void OnConfirm()
		{
			if(OnPrizeScreen != null)
			{
				OnPrizeScreen();	
			}
		}

		public void OnClickBack()
		{
			AudioManager.Instance.PlayClickSound();
			if(OnBack != null)
			{
				OnBack();	
			}
		}
	}
}
