using UnityEngine;

/// <summary>
/// The draw machine's clips, one shown at a time, in the order of a draw: number demo, number draw,
/// sign demo, sign draw, end demo. Showing a clip restarts it and hides the others.
/// </summary>
public class VideoController : MonoBehaviour
{
	private const int NUMBER_DEMO = 0;
	private const int NUMBER_DRAW = 1;
	private const int SIGN_DEMO = 2;
	private const int SIGN_DRAW = 3;
	private const int END_DEMO = 4;

	public GameObject numberDemoClip;

	public GameObject numberDrawClip;

	public GameObject signDemoClip;

	public GameObject signDrawClip;

	public GameObject endDemoClip;

	/// <summary>
	/// Restarts the machine from the given step, for example 2 for the sign demo when a late viewer
	/// joins after the numbers are out.
	/// </summary>
	public void Reset(int step)
	{
		Debug.Log("VideoController - Reset() step=" + step);
		Show(Mathf.Clamp(step, NUMBER_DEMO, END_DEMO));
	}

	public void ShowNumberDemo()
	{
		Show(NUMBER_DEMO);
	}

	public void ShowNumberDraw()
	{
		Show(NUMBER_DRAW);
	}

	public void ShowSignDemo()
	{
		Show(SIGN_DEMO);
	}

	public void ShowSignDraw()
	{
		Show(SIGN_DRAW);
	}

	public void ShowEndDemo()
	{
		Show(END_DEMO);
	}

	private void Show(int clip)
	{
		GameObject[] clips = new GameObject[] { numberDemoClip, numberDrawClip, signDemoClip, signDrawClip, endDemoClip };
		for (int i = 0; i < clips.Length; i++)
		{
			if (clips[i] != null)
			{
				clips[i].SetActive(false);
			}
		}
		if (clips[clip] != null)
		{
			clips[clip].SetActive(true);
		}
	}
}
