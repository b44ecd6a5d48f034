using System;
using UnityEngine;
using UnityEngine.UI;

namespace Calvovo.Popups
{
	/// <summary>
	/// A message with one button and a close button. Each hides the popup before running its
	/// action, so the action may show the popup again.
	/// </summary>
	public class ConfirmPopup : MonoBehaviour
	{
		public Text textMessage;

		public Text textButton;

		private Action onConfirm;

		private Action onClose;

		public void ShowPopup(string text, Action onConfirm = null, Action onClose = null, string buttonText = null)
		{
			Debug.Log("ConfirmPopup - ShowPopup() text=" + text);
			this.onConfirm = onConfirm;
			this.onClose = onClose;
			textMessage.text = text;
			if (textButton != null)
			{
				textButton.text = (buttonText != null) ? buttonText : "OK";
			}
		}

		public void OnClickConfirm()
		{
			AudioManager.Instance.PlayClickSound();
			Action action = onConfirm;
			Hide();
			if (action != null)
			{
				action();
			}
		}

		public void OnClickClose()
		{
			AudioManager.Instance.PlayClickSound();
			Action action = onClose;
			Hide();
			if (action != null)
			{
				action();
			}
		}

		private void Hide()
		{
			onConfirm = null;
			onClose = null;
			gameObject.SetActive(false);
		}
	}
}
