/*
 * Relays its three buttons to its listeners as events, each with a click sound, and plays the bet
 * sound when it first starts.
 */
using UnityEngine;

namespace Calvovo.Screens
{
	/// <summary>
	/// Shown once a grid is stored: back home, play another grid, or get more grids.
	/// </summary>
	public class CongratulationsScreen : MonoBehaviour
	{
		public delegate void ScreenAction();

		public delegate void PlayAction(MonoBehaviour screen);

		public event ScreenAction OnReturn;

		public event PlayAction OnPlay;

		public event ScreenAction OnMoreGrids;

		public void Start()
		{
			AudioManager.Instance.PlaySound(AudioManager.Instance.audioMisc.placeBet, 0f, true);
		}

		public void Update()
		{
			// The back key acts like the return button, click sound included.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnClickReturn();
			}
		}

		public void OnClickReturn()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnReturn != null)
			{
				OnReturn();
			}
		}

		public void OnClickPlay()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnPlay != null)
			{
				// Passes itself so the listener knows which screen the play came from.
				OnPlay(this);
			}
		}

		public void OnClickMoreGrids()
		{
			AudioManager.Instance.PlayClickSound();
			if (OnMoreGrids != null)
			{
				OnMoreGrids();
			}
		}
	}
}
