/*
 * Lists the prizes won in draws that are not yet opened, under one title per draw, with a button
 * that pages in older history. OnEnable either builds the list from the history GridManager
 * already holds, or shows a loading line and fetches the first page. Every fetch callback rebuilds
 * the whole list through FillData. Clicking a prize opens its details when the profile is
 * complete; otherwise it asks the player to complete the profile through the OnProfile event. The
 * details popup can ask for a reload, which refetches as many draws as are already loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Calvovo.Managers;
using Calvovo.Popups;

namespace Calvovo.Screens
{
	public class MyPrizesScreen : MonoBehaviour
	{

		public GameObject prizeTitlePrefab;
		public GameObject prizePrefab;
		public GameObject noPrizePrefab;
		public GameObject buttonMorePrefab;
		public Transform prizesParent;
		public RectTransform scrollView;

		public ConfirmPopup confirmPopup;
		public ConfirmCancelPopup confirmCancelPopup;
		public PrizeDetailsPopup prizeDetailsPopup;

		/// <summary>
		/// Launched when the screen is back
		/// </summary>
		public event ScreenAction OnBack;
		public delegate void ScreenAction();

		/// <summary>
		/// Launched when the user want to display its profile
		/// </summary>
		public event OnProfileAction OnProfile;
		public delegate void OnProfileAction(MonoBehaviour backScreen);

		private void OnEnable()
		{
			Clear();
			// More than one loaded draw, or a history known to be complete, is enough to build the
			// list without a fetch. Otherwise the first page is requested from offset 0.
			if ( (GridManager.Instance.History != null && GridManager.Instance.History.Count > 1) || GridManager.Instance.HistoryCompleted ) {
				FillData();
			} else {
				AddNoPrizeItem("Chargement...");
				ApiManager.Instance.GetHistory(delegate (bool success, string jsonData) {
					FillData();
				}, 0, GridManager.Instance.HistoryLoadStep);
			}
		}

		private void FillData()
		{
			Clear();
			List<Draw> drawsToDisplay = new List<Draw>();
			if (GridManager.Instance.History != null)
			{
				// On ajoute un tirage ouvert SI il n'y a pas déjà le même dans l'historique
				if (DrawManager.Instance.SavedDraw != null)
				{
					// The saved draw is listed first unless an unopened history draw has the same
					// Id. It is only considered while a history is loaded, and its own IsOpened is
					// not checked.
					bool isDuplicate = false;
					foreach (Draw dr in GridManager.Instance.History)
					{
						if (! dr.IsOpened && dr.Id == DrawManager.Instance.SavedDraw.Id)
						{
							isDuplicate = true;
						}
					}
					if (! isDuplicate)
						drawsToDisplay.Add(DrawManager.Instance.SavedDraw);
				}

				// On ajoute les tirages not opened
				foreach (Draw d in GridManager.Instance.History)
				{
					Debug.Log("MyPrizesScreen - FillData() drawId=" + d.Id + " open=" + d.IsOpened);
					if (! d.IsOpened)
						drawsToDisplay.Add(d);
				}
			}

			if (drawsToDisplay.Count > 0)
			{
				foreach (Draw gridDraw in drawsToDisplay)
				{
					this.AddItemTitle("Tirage du " + gridDraw.DateToString);

					List<Prize> prizes = gridDraw.Prizes;
					if (prizes.Count > 0)
					{
						// Regroupe les prix freegrid puis les autres
						int count = 0;
						// Free-grid prizes are summed into one line placed after the other prizes.
						// For example, Amounts 1 and 2 give a single item for 3 extra games, using
						// the plural label because the total is above 1.
						List<Prize> otherPrizes = new List<Prize>();
						foreach (Prize p in prizes)
						{
							if (p.Category == "freegrid")
							{
								count += (int) p.Amount;
							} else
							{
								otherPrizes.Add(p);
							}
						}
						foreach (Prize p in otherPrizes)
						{
							this.AddItem(p.Label, p);
						}

						if (count > 0)
						{
							string label = count + (count > 1 ? " parties supplémentaires" : " partie supplémentaire");
							// Passing no prize hides the item's button, so the free-game total
							// cannot be clicked.
							this.AddItem(label, null);
						}
					} else {
						this.AddNoPrizeItem();
					}
				}

			} else
			{
				this.AddNoPrizeItem("Vous n'avez pas de gain pour le moment");
			}

			// The "more" button shows while older pages of a loaded history remain, below the
			// list or below the no-prize text.
			if (GridManager.Instance.History != null && ! GridManager.Instance.HistoryCompleted)
				this.AddMoreButtonItem();
		}

		private void OnPrizeClicked(Prize prize)
		{
			if (ProfileManager.Instance.IsProfileCompleted())
			{
				prizeDetailsPopup.gameObject.SetActive(true);
				// Unsubscribed first, and again when the screen goes, so one reload runs FillData
				// once however often a prize was opened.
				prizeDetailsPopup.OnReloadHistory -= ForceReloadHistory;
				prizeDetailsPopup.OnReloadHistory += ForceReloadHistory;
				prizeDetailsPopup.ShowPopup(prize);
			} else
			{
				confirmCancelPopup.gameObject.SetActive(true);
				confirmCancelPopup.ShowPopup("Pour récupérer votre lot vous devez d'abord compléter votre profil", () => {
					// This screen is passed to OnProfile as its back screen.
					OnProfile(this);
				});
			}
		}

		private void OnDestroy()
		{
			// This skips the unsubscribe when the popup field is unset or the popup is already
			// destroyed, since Unity's null check reports both.
			if (prizeDetailsPopup != null)
				prizeDetailsPopup.OnReloadHistory -= ForceReloadHistory;
		}

		private void ForceReloadHistory()
		{
			Debug.Log("ForceReloadHistory");
			// This reloads from offset 0 with a length equal to the current history count, so the
			// list keeps as many draws as before.
			ApiManager.Instance.GetHistory(delegate (bool success, string jsonData) {
				FillData();
			}, 0 , GridManager.Instance.History.Count);
		}

		private void Clear()
		{
			// GetComponentsInChildren also returns the container's own Transform, which is skipped
			// so the container survives.
			foreach (Transform t in prizesParent.GetComponentsInChildren<Transform>() )
			{
				if (t != prizesParent)
					UnityEngine.Object.Destroy(t.gameObject);
			}
		}
			
		private GameObject AddItem(string label, Prize prize = null)
		{
			GameObject item = GameObject.Instantiate(prizePrefab);
			item.GetComponentInChildren<Text>().text = label;
			if (prize == null)
			{
				item.GetComponentInChildren<Button>().gameObject.SetActive(false);
			}
			else
			{
				item.GetComponentInChildren<Button>().onClick.AddListener(delegate {
					if (prize != null)
					{
						OnPrizeClicked(prize);
					}
				});
			}
			item.transform.SetParent(prizesParent);
			item.transform.localScale = Vector3.one;
			return item;
		}

		/// <summary>
		/// This adds a text line with no button; when no label is given, it reads that no prize was
		/// won.
		/// </summary>
		private GameObject AddNoPrizeItem(string label = null)
		{
			if (label == null)
			{
				label = "Aucun lot gagné";
			}

			GameObject item = GameObject.Instantiate(noPrizePrefab);
			item.GetComponentInChildren<Text>().text = label;
			item.transform.SetParent(prizesParent);
			item.transform.localScale = Vector3.one;
			return item;
		}

		private GameObject AddItemTitle(string label)
		{
			GameObject item = GameObject.Instantiate(prizeTitlePrefab);
			item.GetComponentInChildren<Text>().text = label;
			item.transform.SetParent(prizesParent);
			item.transform.localScale = Vector3.one;
			return item;
		}

		private GameObject AddMoreButtonItem()
		{
			GameObject item = GameObject.Instantiate(buttonMorePrefab);
			item.GetComponentInChildren<Button>().onClick.AddListener(() => {
				OnLoadMoreClicked();
			});
			item.transform.SetParent(prizesParent);
			item.transform.localScale = Vector3.one;
			return item;
		}

		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnClickBack();
			}
		}

		public void OnLoadMoreClicked()
		{
			AudioManager.Instance.PlayClickSound();
			// The next page starts right after the loaded draws. For example, with 10 draws loaded
			// the request begins at offset 10.
			ApiManager.Instance.GetHistory(delegate (bool success, string jsonData) {
				FillData();
			}, GridManager.Instance.History.Count, GridManager.Instance.HistoryLoadStep);
		}

		public void OnClickBack()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnBack != null)
				OnBack();
		}

	}
}
