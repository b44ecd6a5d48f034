/*
 * Runs a countdown popup driven by Update, counting the ShowPopup time down in seconds of frame
 * time. Whoever ends it, the popup hides before its action runs, and OnDisable clears both
 * actions, so each wait fires at most one action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Calvovo.Popups
{
	/// <summary>
	/// A message with a countdown. At zero it hides and runs onComplete; Cancel hides and runs
	/// onCancel. Hidden by anyone else, it stops and runs nothing.
	/// </summary>
	public class WaitPopup : MonoBehaviour
	{
		/// <summary>
		/// Points at the last popup that awoke or was enabled, and goes back to null only when that
		/// popup is destroyed.
		/// </summary>
		public static WaitPopup Instance { get; private set; }

		public Text textMessage;

		public Text textTime;

		private float remainingTime;

		private bool waiting;

		private Action onComplete;

		private Action onCancel;

		public void Awake()
		{
			Instance = this;
		}

		public void OnEnable()
		{
			Instance = this;
		}

		public void OnDisable()
		{
			waiting = false;
			onComplete = null;
			onCancel = null;
		}

		public void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public void ShowPopup(string text, float timeToWait, Action onComplete, Action onCancel)
		{
			Debug.Log("WaitPopup - ShowPopup() text=" + text + " timeToWait=" + timeToWait);
			this.onComplete = onComplete;
			this.onCancel = onCancel;
			textMessage.text = text;
			remainingTime = timeToWait;
			waiting = true;
			UpdateTime();
		}

		public void Update()
		{
			if (!waiting)
			{
				return;
			}
			remainingTime -= Time.deltaTime;
			UpdateTime();
			if (remainingTime <= 0f)
			{
				Debug.Log("WaitPopup - Update() time is up");
				// Copied before hiding, because the OnDisable that SetActive(false) triggers
				// clears onComplete.
				Action action = onComplete;
				gameObject.SetActive(false);
				if (action != null)
				{
					action();
				}
			}
		}

		public void OnClickCancel()
		{
			AudioManager.Instance.PlayClickSound();
			Action action = onCancel;
			gameObject.SetActive(false);
			if (action != null)
			{
				action();
			}
		}

		private void UpdateTime()
		{
			if (textTime != null)
			{
				// Rounded up, so the text shows 1 until time runs out: 2.3 seconds show 3, and a
				// negative remainder shows 0.
				textTime.text = Mathf.Max(0, Mathf.CeilToInt(remainingTime)).ToString();
			}
		}
	}
}
