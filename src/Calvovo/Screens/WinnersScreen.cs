/*
 * Shows the winners list. On each enable it removes old rows, shows a loading text and calls
 * ApiManager.Instance.GetWinners. The callback rebuilds the rows from
 * ServerManager.Instance.AllWinners rather than from the JSON it receives. With no winners, the
 * info text shows either the empty message or the failure message, depending on success. Escape or
 * the back button plays a click and raises OnBack.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Calvovo.Managers;

namespace Calvovo.Screens
{
	/// <summary>
	/// The winners list from the server, one row per winner, newest as the server orders them.
	/// </summary>
	public class WinnersScreen : MonoBehaviour
	{
		public delegate void ScreenAction();

		public event ScreenAction OnBack;

		public GameObject winnerItemPrefab;

		public Transform winnersParent;

		public Text infoText;

		void OnEnable()
		{
			Clear();
			infoText.gameObject.SetActive(true);
			infoText.text = "Chargement...";
			ApiManager.Instance.GetWinners(delegate(bool success, string jsonData) {
				// A destroyed screen compares equal to null through Unity's overloaded ==, so an
				// answer that arrives late touches nothing.
				if (this == null)
				{
					return;
				}
				FillData(success);
			});
		}

		void FillData(bool success)
		{
			Clear();
			if (ServerManager.Instance.AllWinners != null && ServerManager.Instance.AllWinners.Count > 0)
			{
				infoText.gameObject.SetActive(false);
				foreach (Winner winner in ServerManager.Instance.AllWinners)
				{
					AddItem(winner);
				}
			}
			else
			{
				infoText.gameObject.SetActive(true);
				infoText.text = success ? "Aucun gagnant pour le moment" : "Impossible de charger les gagnants, réessayez plus tard.";
			}
		}

		void Clear()
		{
			// The results include winnersParent's own Transform, hence the check. Destroyed rows
			// disappear at the end of the frame, not at once.
			foreach (Transform child in winnersParent.GetComponentsInChildren<Transform>())
			{
				if (child != winnersParent)
				{
					GameObject.Destroy(child.gameObject);
				}
			}
		}

		GameObject AddItem(Winner winner)
		{
			GameObject go = GameObject.Instantiate(winnerItemPrefab);
			foreach (Text text in go.GetComponentsInChildren<Text>())
			{
				switch (text.name)
				{
				case "TextName":
					text.text = winner.Name;
					break;
				case "TextCity":
					text.text = winner.City;
					break;
				case "TextLabel":
					text.text = winner.Label;
					break;
				case "TextDate":
					text.text = (winner.Date == DateTime.MinValue) ? string.Empty : winner.Date.ToString("dd/MM/yyyy");
					break;
				}
			}
			// SetParent keeps world space by default, which can change the local scale; resetting
			// it keeps each row at prefab size.
			go.transform.SetParent(winnersParent);
			go.transform.localScale = Vector3.one;
			return go;
		}

		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnClickBack();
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
