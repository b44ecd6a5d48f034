/*
 * Builds one summary of a draw's winnings from cash, free grids and prize labels. It picks the
 * title and the prize sound from that summary and runs onConfirm once the player closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Calvovo.Managers;

namespace Calvovo.Popups
{
	/// <summary>
	/// The result of a watched draw: what the player's grids won, or that they won nothing.
	/// </summary>
	public class GetPrizePopup : MonoBehaviour
	{
		public Text textTitle;

		public Text textMessage;

		public GameObject jackpotBox;

		private Action onConfirm;

		public void ShowPopup(int freeGrids, float cash, List<Prize> prizes, bool jackpot, Action onConfirm)
		{
			this.onConfirm = onConfirm;
			List<string> lines = new List<string>();
			if (cash > 0f)
			{
				// Up to two decimals with a comma: 12.5 gives "12,5 €", and 3.456 gives "3,46 €".
				lines.Add(cash.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',') + " €");
			}
			if (freeGrids > 0)
			{
				lines.Add(freeGrids + (freeGrids > 1 ? " parties supplémentaires" : " partie supplémentaire"));
			}
			if (prizes != null)
			{
				foreach (Prize prize in prizes)
				{
					lines.Add(prize.Label);
				}
			}
			if (jackpotBox != null)
			{
				jackpotBox.SetActive(jackpot);
			}
			if (lines.Count == 0)
			{
				textTitle.text = "Dommage !";
				textMessage.text = "Vous n'avez rien gagné à ce tirage.\nRetentez votre chance au prochain tirage !";
			}
			else
			{
				textTitle.text = jackpot ? "JACKPOT !" : "Félicitations !";
				textMessage.text = "Vous avez gagné :\n- " + string.Join("\n- ", lines.ToArray());
			}
			Debug.Log("GetPrizePopup - ShowPopup() " + textTitle.text + " " + textMessage.text);
			// A jackpot plays the sound even when no line was built.
			if (jackpot || lines.Count > 0)
			{
				AudioManager.Instance.PlaySound(AudioManager.Instance.audioWatchDraw.prize, 0f, true);
			}
		}

		public void OnClickConfirm()
		{
			AudioManager.Instance.PlayClickSound();
			Action action = onConfirm;
			// Cleared before the action runs, so the action fires once per ShowPopup.
			onConfirm = null;
			gameObject.SetActive(false);
			if (action != null)
			{
				action();
			}
		}
	}
}
