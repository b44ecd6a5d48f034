using UnityEngine;

namespace Calvovo.Screens
{
	/// <summary>
	/// Offers more grids through the sponsored offers of its NativeAdView, asked for each time the
	/// screen is shown.
	/// </summary>
	public class MoreGridsScreen : MonoBehaviour
	{
		public delegate void ScreenAction();

		public event ScreenAction OnBack;

		public NativeAdView nativeAdView;

		public void OnEnable()
		{
			nativeAdView.RequestAd();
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
