/*
 * Shows a question and runs the caller's Ok or Cancel action after hiding itself; the actions set
 * by ShowPopup last only until the next click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Calvovo.Popups
{
	/// <summary>
	/// A question with Ok and Cancel. Both hide the popup, then run their action.
	/// </summary>
	public class ConfirmCancelPopup : MonoBehaviour
	{
		public Text textMessage;

		private Action onConfirm;

		private Action onCancel;

		public void ShowPopup(string text, Action onConfirm, Action onCancel = null)
		{
			Debug.Log("ConfirmCancelPopup - ShowPopup() text=" + text);
			this.onConfirm = onConfirm;
			this.onCancel = onCancel;
			textMessage.text = text;
		}

		public void OnClickOk()
		{
			AudioManager.Instance.PlayClickSound();
			// Copied before Hide clears the fields, so the action still runs and may show the
			// popup again with new actions.
			Action action = onConfirm;
			Hide();
			if (action != null)
			{
				action();
			}
		}

		public void OnClickCancel()
		{
			AudioManager.Instance.PlayClickSound();
			Action action = onCancel;
			Hide();
			if (action != null)
			{
				action();
			}
		}

		private void Hide()
		{
			onConfirm = null;
			onCancel = null;
			gameObject.SetActive(false);
		}
	}
}
