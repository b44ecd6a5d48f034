/*
 * Shows one prize and lets the player claim its code. ShowPopup fills the texts, starts the image
 * download and shows either the code box or the claim button. OnClickClaim asks ApiManager for the
 * code, refreshes the view if the same prize is still shown, and tells subscribers to reload their
 * history. Both the image and the claim answer arrive later, so their callbacks first check that
 * the popup still exists and still shows the prize they were started for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using SynoRel;
using Calvovo.Managers;

namespace Calvovo.Popups
{
	/// <summary>
	/// One prize won: its label, description, claim instructions and image. A claimed prize shows
	/// its code and expiry; otherwise the claim button asks the server for the code.
	/// </summary>
	public class PrizeDetailsPopup : MonoBehaviour
	{
		public delegate void ReloadHistoryAction();

		public event ReloadHistoryAction OnReloadHistory;

		public Text textLabel;

		public Text textDesc;

		public Text textClaim;

		public RawImage image;

		public Button claimButton;

		public GameObject codeBox;

		public Text textCode;

		public Text textExpire;

		private Prize prize;

		public void ShowPopup(Prize prize)
		{
			Debug.Log("PrizeDetailsPopup - ShowPopup() gainId=" + prize.RefId + " label=" + prize.Label);
			this.prize = prize;
			textLabel.text = prize.Label;
			textDesc.text = prize.Desc;
			// The claim text is left blank when it only repeats the description.
			textClaim.text = (prize.ClaimDesc != prize.Desc) ? prize.ClaimDesc : string.Empty;
			// Re-enabled here because a claim started for a prize shown earlier may have left the
			// button off.
			claimButton.interactable = true;
			LoadImage(prize);
			UpdateCode();
		}

		private void UpdateCode()
		{
			// A non-empty RefCode is what marks the prize as claimed.
			bool claimed = !string.IsNullOrEmpty(prize.RefCode);
			codeBox.SetActive(claimed);
			claimButton.gameObject.SetActive(!claimed);
			if (claimed)
			{
				textCode.text = prize.RefCode;
				textExpire.text = string.IsNullOrEmpty(prize.DtExpire) ? string.Empty : "Valable jusqu'au " + FormatDate(prize.DtExpire);
			}
		}

		private static string FormatDate(string date)
		{
			DateTime dt;
			// A date the invariant culture can read is shown as day/month/year; anything else is
			// shown as received.
			if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
			{
				return dt.ToString("dd/MM/yyyy");
			}
			return date;
		}

		private void LoadImage(Prize prize)
		{
			// Cleared first so the previous prize's image never shows under this one, even when
			// this one has no image.
			image.texture = null;
			if (prize.ImageUrl == null || prize.ImageUrl == string.Empty)
			{
				return;
			}
			Dictionary<string, System.Object> dico = new Dictionary<string, System.Object>();
			dico.Add("img", image);
			dico.Add("prize", prize);
			// The dictionary carries the target image and the prize, so OnImageLoaded can tell a
			// stale load from the current one.
			LeanLoader.load(prize.ImageUrl, new LLOptions().setUseCache(true).setCacheLife(86400 * 7).setOnLoad(OnImageLoaded).setOnLoadParam(dico));
		}

		private void OnImageLoaded(Texture2D tex, Dictionary<string, System.Object> dico)
		{
			// A slow image of a prize shown earlier must not replace the current one.
			if (this == null || dico["prize"] != prize)
			{
				return;
			}
			RawImage img = dico["img"] as RawImage;
			img.texture = tex;
		}

		public void OnClickClaim()
		{
			AudioManager.Instance.PlayClickSound();
			// Kept so the answer applies to the prize that was claimed, even if the popup shows
			// another prize by then.
			Prize claimed = prize;
			claimButton.interactable = false;
			ApiManager.Instance.GetPrizeCode(claimed, delegate(bool success, string jsonData) {
				if (this == null)
				{
					return;
				}
				if (success)
				{
					Debug.Log("PrizeDetailsPopup - OnClickClaim() code=" + claimed.RefCode + " expire=" + claimed.DtExpire);
					if (claimed == prize)
					{
						UpdateCode();
					}
					ReloadHistory();
				}
				else
				{
					claimButton.interactable = true;
					// A server error key that has a localized text shows that text; any other key
					// shows the generic error.
					string text = (LocalizeManager.Instance.Contains("error." + jsonData)) ? ("error." + jsonData).Localize() : "error.GENERIC".Localize();
					GameSceneManager scene = AppSceneManager.GetScene<GameSceneManager>();
					if (scene != null)
					{
						scene.ShowConfirmPopup(text);
					}
				}
			});
		}

		/// <summary>
		/// Subscribers whose screen was destroyed since they subscribed are dropped instead of
		/// called.
		/// </summary>
		private void ReloadHistory()
		{
			if (OnReloadHistory == null)
			{
				return;
			}
			foreach (ReloadHistoryAction action in OnReloadHistory.GetInvocationList())
			{
				UnityEngine.Object target = action.Target as UnityEngine.Object;
				// Unity compares destroyed objects equal to null, so this catches subscribers
				// whose object is gone; handlers on static methods or plain objects are always
				// called.
				if (action.Target is UnityEngine.Object && target == null)
				{
					// Removing inside the loop is fine because the loop walks the copy that
					// GetInvocationList returns.
					OnReloadHistory -= action;
					continue;
				}
				action();
			}
		}

		public void OnClickClose()
		{
			AudioManager.Instance.PlayClickSound();
			gameObject.SetActive(false);
		}
	}
}
