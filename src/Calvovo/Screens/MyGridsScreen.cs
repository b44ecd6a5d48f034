/*
 * Shows the player's grids for one draw at a time and lets the player step between draws with two
 * arrows. The draw is either the current one or one taken from the history. OnEnable resets to the
 * current draw and asks ApiManager for the current grids. LoadGrids then rebuilds every row from
 * GridManager data whenever the shared index changes. Older draws are fetched page by page from
 * OnClickPreviousDate when the loaded history does not yet reach the requested index. For a past
 * draw, each row is compared with the winning grid and its unmatched slots are disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Calvovo.Managers;
using Calvovo.Popups;
using Calvovo.UI;

namespace Calvovo.Screens
{
	public class MyGridsScreen : MonoBehaviour
	{
		[SerializeField]
		private GridRowController gridPrefab;

		[SerializeField]
		private GameObject parent;

		[SerializeField]
		private Text date;

		[SerializeField]
		private Text nextDrawText;

		[SerializeField]
		private GridRowController gridHeader;

		[SerializeField]
		private GameObject leftArrow;

		[SerializeField]
		private GameObject rightArrow;

		private List<GameObject> grids;

		private DateTime selectedDateTime;

		private int index = 0; // Index -1 = Grid en cours, 0 = Grid précédente

		/// <summary>
		/// Launched when the screen is back
		/// </summary>
		public event ScreenAction OnBack;
		public delegate void ScreenAction();

		private void OnEnable()
		{
			index = -1;
			this.gridHeader.gameObject.SetActive(false);
			leftArrow.SetActive(false);
			rightArrow.SetActive(false);
			date.text = string.Empty;

			// The callback ignores success and always calls LoadGrids, so the rows show whatever
			// CurrentGrids holds when the reply arrives.
			ApiManager.Instance.GetCurrentGrids(delegate(bool success, string jsonData) {
				LoadGrids();
			});
		}

		private void LoadGrids()
		{
			this.ClearGrids();

			Grid winningGrid = null;
			List<Grid> theGrids = new List<Grid>();
			string titleDate = string.Empty;

			// With no history loaded this falls back to the current draw and resets index to -1,
			// so the arrows match what is shown.
			if (this.index == -1 || GridManager.Instance.History == null || GridManager.Instance.History.Count == 0)
			{
				// On affiche la grille en cours
				this.index = -1;
				if (GridManager.Instance.CurrentGrids != null)
					theGrids = GridManager.Instance.CurrentGrids;
				titleDate = ServerManager.Instance.DrawTime.ToString("dd/MM/yyyy");
				winningGrid = null;
			}
			else
			{
				// On affiche une grille précédente
				if (this.index >= GridManager.Instance.History.Count)
					this.index = GridManager.Instance.History.Count - 1;

				// If index ran past the loaded history, it was clamped just above to the oldest
				// loaded draw. For example, index 7 with 5 draws loaded shows History[4].
				Draw d = GridManager.Instance.History[this.index];
				titleDate = d.DateToString;
				theGrids = d.Grids;
				winningGrid = d.Grid;

				Debug.Log("MyGridsScreen - LoadGrids() index=" + this.index + " drawId=" + d.Id + " dt=" + d.DateToString);
			}

			// While more history can still be fetched, the left arrow stays visible so that
			// pressing it triggers a load. Once the history is complete, it shows only if an older
			// draw remains. The right arrow shows on any past draw, since stepping forward ends at
			// the current draw.
			if (GridManager.Instance.HistoryCompleted)
				this.leftArrow.SetActive(this.index < GridManager.Instance.History.Count - 1);
			else
				this.leftArrow.SetActive(true);
			this.rightArrow.SetActive(this.index > -1);

			this.date.text = titleDate;

			// Only a past draw has a winning grid. The header shows that grid, while the current
			// draw shows the next draw's time text instead.
			if (winningGrid != null)
			{
				this.gridHeader.gameObject.SetActive(true);
				this.nextDrawText.gameObject.SetActive(false);
				this.InitGrid(this.gridHeader, winningGrid);
			}
			else
			{
				this.gridHeader.gameObject.SetActive(false);
				this.nextDrawText.gameObject.SetActive(true);
				nextDrawText.text = ServerManager.Instance.DrawTimeFullText;
			}

			// Rows are created fresh on every call, because ClearGrids at the top destroyed the
			// previous set. The new list keeps them for the next clear.
			if (theGrids.Count > 0)
			{
				grids = new List<GameObject>();

				for (int i = 0; i < theGrids.Count; i++)
				{
					GridRowController grid = GameObject.Instantiate(gridPrefab);
					grid.gameObject.transform.SetParent(parent.transform);
					grid.transform.localScale = Vector3.one;
					InitGrid(grid, theGrids[i]);

					// Slots are graded only against a known winning grid. The score text is
					// emptied in both branches.
					if (winningGrid != null)
					{
						setGridStars(grid, theGrids[i], winningGrid);
						grid.Score.text = string.Empty;
					}
					else
					{
						grid.Score.text = string.Empty;
					}

					grids.Add(grid.gameObject);
				}
			}

		}

		private void ClearGrids()
		{
			if (grids != null)
			{
				for (int i = 0; i < grids.Count; i++)
				{
					GameObject.Destroy(grids[i]);
				}
				grids.Clear();
			}
		}

		private void InitGrid(GridRowController content, Grid grid)
		{
			// A grid has seven elements: slots 0 to 4 are numbers and slots 5 and 6 are signs, as
			// setBallIcon dispatches.
			for (int i = 0; i < 7; i++)
			{
				setBallIcon(content, grid.GetElement(i), i);
			}
		}

		private void setGridStars(GridRowController content, Grid grid, Grid winningGrid)
		{
			for (int i = 0; i < 7; i++)
			{
				// The second argument tells HasElement whether the slot is one of the two sign
				// slots. Any element not found in the winning grid is disabled on the row.
				if (!winningGrid.HasElement(grid.GetElement(i), (i >= 5)))
				{
					content.Disable(i);
				}
			}
		}

		private void setBallIcon(GridRowController obj, int id, int index)
		{
			if (index >= 5)
			{
				// Sign ids map to sprite names one lower. For example, slot 6 with id 3 sets
				// Signs[1] from the sprite named 2 in the signs folder.
				obj.Signs[(index - 5)].sprite = Resources.Load<Sprite>("Textures/UI/signs/" + (id - 1));
			}
			else
			{
				obj.Numbers[index].text = id + string.Empty;
			}
		}

		public void OnClickBack()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnBack != null)
				OnBack();
		}

		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnClickBack();
			}
		}

		public void OnClickNextDate()
		{
			AudioManager.Instance.PlayClickSound();
			// Stepping toward the current draw never needs a fetch, because the newer entry is
			// already loaded. From index 0 this reaches -1, the current grids.
			this.index--;
			LoadGrids();
		}

		public void OnClickPreviousDate()
		{
			AudioManager.Instance.PlayClickSound();
			this.index++;
			// Example: with 5 draws loaded, index goes from 4 to 5 and the entry is missing, so
			// the page starting at offset 5 is requested and LoadGrids runs on reply. If no draw
			// was added, LoadGrids clamps back to the oldest one.
			if (GridManager.Instance.History != null && GridManager.Instance.History.Count > this.index)
			{
				// On a l'historique, on affiche
				LoadGrids();
			}
			else
			{
				// On charge l'historique
				this.leftArrow.SetActive(false);
				this.rightArrow.SetActive(false);
				this.date.text = "Chargement...";
				ApiManager.Instance.GetHistory(delegate(bool success, string jsonData) {
					LoadGrids();
				}, this.index, GridManager.Instance.HistoryLoadStep);
			}
		}

	}
}
