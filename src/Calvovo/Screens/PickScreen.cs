/*
 * Lets the player build a grid of targetNumberAmount numbers and targetSignAmount signs by tapping
 * the PickElement children of elementContainer, keeping the picks in two ordered lists that
 * Filled, UpdateInstructions and StoreGrid read. Every pick, whether tapped or made by the
 * random-pick coroutine, goes through OnElementClicked, which applies the per-type limit and
 * refreshes the instruction text. Awake must create the lists before OnEnable runs Clear and
 * before Start wires the click events. StoreGrid turns the picks into integers and hands them to
 * GridManager while an overlay is shown, and validation and back navigation are only raised as
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calvovo.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Calvovo.Screens
{
	public class PickScreen : MonoBehaviour
	{
		/// <summary>
		/// Shared by OnValidate and OnBack; subscribers receive no arguments.
		/// </summary>
		public delegate void ValidateGridAction();

		public event ValidateGridAction OnValidate;

		public event ValidateGridAction OnBack;

		public GameObject elementContainer;

		public GameObject[] signTooltips;

		/// <summary>
		/// Every PickElement found under elementContainer in Start, in hierarchy order; a number's
		/// position here plus one is the value StoreGrid sends, and random picks draw from this
		/// list.
		/// </summary>
		private List<PickElement> elements;

		/// <summary>
		/// Numbers in pick order; OnElementClicked refuses additions once targetNumberAmount is
		/// reached, so the list never grows past it.
		/// </summary>
		private List<PickElement> selectedNumberElements;

		private List<PickElement> selectedSignElements;

		public int targetNumberAmount = 5;

		public int targetSignAmount = 2;

		public Text titlePickNumbers;

		public GameObject overlay;

		public GameObject noAdBox;

		public Text noAdCounter;

		public bool Filled
		{
			// True only when both counts sit exactly at their targets, e.g. 5 numbers and 2 signs
			// with the defaults.
			get { return selectedNumberElements.Count == targetNumberAmount && selectedSignElements.Count == targetSignAmount; }
		}

		public void Awake() 
		{
			// Created here because Unity calls OnEnable, and so Clear, before Start, and Clear
			// walks these lists.
			elements = new List<PickElement>();
			selectedNumberElements = new List<PickElement>();
			selectedSignElements = new List<PickElement>();
		}

		public void Start()
		{
			PickElement[] pickElements = elementContainer.GetComponentsInChildren<PickElement>();
			foreach (PickElement element in pickElements)
			{
				elements.Add(element);
				element.OnElementClicked += OnElementClicked;
			}
			// Start runs after OnEnable's Clear, so this text replaces the one UpdateInstructions
			// wrote, until the next selection change.
			titlePickNumbers.text = string.Format ("screen.game.instructions".Localize (), targetNumberAmount, targetSignAmount);

			// The box and its "x" counter appear only when the server reports at least one no-ad
			// grid; at zero the box is hidden.
			if (ServerManager.Instance.NbNoAdGrids > 0) {
				noAdBox.SetActive (true);
				noAdBox.GetComponentInChildren<Text> ().text = "Sans pub";
				noAdCounter.text = "x" + ServerManager.Instance.NbNoAdGrids;
			} else {
				noAdBox.SetActive (false);
			}

			// Destroy cancels this request.
			AdvertisementManager.Instance.RequestRewardedVideo (null);
		}

		public void OnEnable() 
		{
			Clear ();
		}

		public void Clear()
		{
			// Elements are unselected before the lists are emptied, so no element keeps its
			// selected look.
			foreach (PickElement element in selectedNumberElements)
			{
				element.Unselect ();
			}
			foreach (PickElement element in selectedSignElements)
			{
				element.Unselect ();
			}
			selectedNumberElements.Clear ();
			selectedSignElements.Clear ();
			overlay.SetActive (false);
			UpdateInstructions ();
		}

		/// <summary>
		/// Keeps the first nbToKeepCount picked numbers and signsToKeepCount picked signs and
		/// unselects the rest, walking backwards so removal does not shift unvisited entries.
		/// </summary>
		public void Clear(int nbToKeepCount, int signsToKeepCount)
		{
			// Walks down from the last pick, e.g. 4 numbers with 2 kept unselects indices 3 then
			// 2; a keep count at or above the current count runs no iterations.
			for (int i = selectedNumberElements.Count - 1; i >= nbToKeepCount; i--)
			{
				PickElement element = selectedNumberElements [i];
				element.Unselect ();
				selectedNumberElements.Remove (element);
			}
			for (int i = selectedSignElements.Count - 1; i >= signsToKeepCount; i--)
			{
				PickElement element = selectedSignElements [i];
				element.Unselect ();
				selectedSignElements.Remove (element);
			}
		}

		public void Update() 
		{
			if (Input.GetKeyDown(KeyCode.Escape)) 
			{
				OnClickBack();	
			}
		}

		public void OnClickClear()
		{
			AudioManager.Instance.PlaySound (AudioManager.Instance.audioInterface.clear, 0f, true);
			Clear ();
		}

		public void OnClickRandom()
		{
			AudioManager.Instance.PlaySound (AudioManager.Instance.audioInterface.randomize, 0f, true);
			StartCoroutine (RandomPickRoutine ());
		}

		private IEnumerator RandomPickRoutine() 
		{
			// Picks already made when random was pressed are remembered so every reroll keeps
			// them.
			int nbToKeepCount = selectedNumberElements.Count;
			int signsToKeepCount = selectedSignElements.Count;

			int loops = 4;
			for (int j = 0; j < loops; j++) 
			{
				// With nothing picked, or a full grid, everything is rerolled; otherwise only
				// later picks are dropped, e.g. 3 numbers and 0 signs kept means 2 numbers and 2
				// signs are redrawn on each pass.
				if (nbToKeepCount + signsToKeepCount == 0 || nbToKeepCount + signsToKeepCount == targetNumberAmount + targetSignAmount) 
				{
					Clear ();
				} 
				else
				{
					Clear (nbToKeepCount, signsToKeepCount);
				}
				// Already selected elements are skipped, and forced picks of a type at its limit
				// are refused silently, so each pass only adds to a type still below its target.
				while(selectedNumberElements.Count < targetNumberAmount || selectedSignElements.Count < targetSignAmount)
				{
					PickElement element = elements [UnityEngine.Random.Range (0, elements.Count)];
					if (!element.Selected) 
					{
						OnElementClicked (element, true);
					}
				}
				// The grid is refilled 4 times, 0.15 seconds apart, and the last fill is the one
				// that stays.
				yield return new WaitForSeconds(0.15f);
			}
			UpdateInstructions ();
		}

		public void OnClickValidate()
		{
			AudioManager.Instance.PlayClickSound();
			Telmetro.Managers.TrackerManager.TrackPageview ("ValidateGrid");
			if(OnValidate != null)
			{
				OnValidate();	
			}
		}

		public void ShowOverlay(string text = "")
		{
			overlay.SetActive(true);
			overlay.GetComponentInChildren<Text>().text = text;
		}

		public void HideOverlay()
		{
			overlay.SetActive(false);
		}

		public void OnClickBack()
		{
			AudioManager.Instance.PlayClickSound();
			if(OnBack != null)
			{
				OnBack();	
			}
		}

		public void StoreGrid(ApiManager.HTTPCallbackDelegate callback = null) 
		{
			// Numbers become 1-based positions in elements, e.g. the third element found sends 3,
			// followed by each sign's own id, so the list holds numbers first, then signs, each in
			// pick order.
			List<int> grid = new List<int>();
			foreach (PickElement element in this.selectedNumberElements)
			{
				grid.Add(elements.IndexOf(element) + 1);
			}
			foreach (PickElement element in this.selectedSignElements)
			{
				grid.Add(element.id);
			}
			ShowOverlay("text.store.grid".Localize());
			// The overlay is hidden whether the store succeeded or not, then the caller's callback
			// gets the same result.
			GridManager.Instance.AddGrid(grid, delegate(bool success, string jsonData)
				{
					HideOverlay ();
					if (callback != null) 
					{
						callback (success, jsonData);
					}
				});
		}
					

		IEnumerator showSignTooltip(int idx)
		{
			Debug.Log ("showSignTooltip for index: " + idx);
			// An index in elements becomes a tooltip slot by subtracting 49, e.g. index 50 shows
			// signTooltips[1]; indexes whose slot reaches the array length show nothing.
			var i = idx - 49;
			if (i < signTooltips.Length) 
			{
				signTooltips[i].SetActive (true);
				yield return new WaitForSeconds (0.75f);
				signTooltips[i].SetActive (false);
			}
		}

		public void OnElementClicked(PickElement element, bool forced = false)
		{
			// Tapping a selected element always unselects it, even when its type is full; forced
			// calls skip the sound.
			if (element.Selected)
			{
				if (!forced)
				{
					AudioManager.Instance.PlaySound(AudioManager.Instance.audioInterface.buttonPickReverse, -0.25f, false);
				}
				element.Unselect ();
				if (element.type == PickElement.Type.Number)
				{
					selectedNumberElements.Remove (element);
				} 
				else
				{
					selectedSignElements.Remove (element);
				}
			} 
			else
			{
				// Choosing the list and limit by type lets numbers and signs share one path.
				List<PickElement> selectedElements = (element.type == PickElement.Type.Number) ? selectedNumberElements : selectedSignElements;
				int targetAmount = (element.type == PickElement.Type.Number) ? targetNumberAmount : targetSignAmount;
				// At the limit the pick is refused, and only a player tap hears the error sound.
				if (selectedElements.Count < targetAmount) 
				{
					selectedElements.Add (element);
					element.Select ();
					// Tooltips appear only for signs the player taps, not for random picks.
					if (element.type != PickElement.Type.Number && !forced)
					{
						StartCoroutine (showSignTooltip(elements.IndexOf(element)));
					}

					if (!forced)
					{
						AudioManager.Instance.PlaySound(AudioManager.Instance.audioInterface.buttonPick, 0f, true);
					}					
				}
				else 
				{
					if (!forced)
					{
						AudioManager.Instance.PlaySound(AudioManager.Instance.audioInterface.wrongButton, 0f, true);
					}
				}
			}
			UpdateInstructions ();
		}

		public void UpdateInstructions()
		{
			int numbersMissingCount = targetNumberAmount - selectedNumberElements.Count;
			int signsMissingCount = targetSignAmount - selectedSignElements.Count;
			string text = "screen.game.instructionsMore".Localize () + " ";
			// Starts with the "more" phrase unless nothing is picked; e.g. 2 of 5 numbers and 0 of
			// 2 signs gives the "more" phrase, "3", the plural numbers word, the "and" word, "2"
			// and the plural signs word.
			if (selectedNumberElements.Count == 0 && selectedSignElements.Count == 0)
			{
				text = "screen.game.instructionsChoose".Localize () + " "; 
			}
			if(numbersMissingCount > 0)
			{
				// The singular word is used when exactly one is missing.
				if(numbersMissingCount > 1)
				{
					text += numbersMissingCount + " " + "screen.game.instructionsNumbers".Localize ();
				}
				else
				{
					text += numbersMissingCount + " " + "screen.game.instructionsNumber".Localize ();
				}
				if(signsMissingCount > 0)
				{
					text += " " + "screen.game.instructionsAnd".Localize() + " ";
				}
			}
			if(signsMissingCount > 0)
			{
				if(signsMissingCount > 1)
				{
					text += signsMissingCount + " " + "screen.game.instructionsSigns".Localize ();
				}
				else
				{
					text += signsMissingCount + " " + "screen.game.instructionsSign".Localize ();
				}
			}
			// A full grid replaces everything built above with the submit prompt.
			if(numbersMissingCount == 0 && signsMissingCount == 0)
			{
				text = "screen.game.instructionsSubmitNow".Localize();
			}
			titlePickNumbers.text = text;
		}

		public void Destroy()
		{
			// Cancels the video request made in Start, then destroys the whole screen object.
			AdvertisementManager.Instance.CancelVideoRequest ();
			GameObject.Destroy(gameObject);
		}
	}
}
