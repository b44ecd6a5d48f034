/*
 * Shows a short feedback badge. It starts at zero scale, grows in over 0.35 s, stays for 3 s,
 * shrinks and then destroys itself, while a child element spins every frame. Callers set its text
 * through one of three setters.
 */
using Calvovo.Managers;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MatchFeedback : MonoBehaviour
{
	public Text matchText;

	public GameObject rotatingElement;

	public float rotatingSpeed = 500f;

	public int CorrectMatches
	{
		set
		{
			// A value of 1 picks the singular key, and any other value, including 0, picks the
			// plural.
			this.matchText.text = string.Format((value != 1) ? "screen.watchdraw.correctmatches.plural".Localize() : "screen.watchdraw.correctmatches.singular".Localize(), value.ToString());
		}
	}

	public int PrizeRank
	{
		set
		{
			Prize prizeByRank = ServerManager.Instance.GetPrizeByRank(value);
			// When the server has no prize for the rank, the text is left as it was.
			if (prizeByRank != null)
			{
				this.matchText.text = "Rang " + value + " !";
			}
		}
	}

	public string TextLabel
	{
		set
		{
			this.matchText.text = value;
		}
	}

	public void Awake()
	{
		transform.localScale = Vector3.zero;
	}

	public void Start()
	{
		StartCoroutine(this.ShowRoutine());
	}

	public void Update()
	{
		// The z angle advances rotatingSpeed degrees per second. For example, 500 × a 0.02 s frame
		// gives 10 degrees.
		this.rotatingElement.transform.localEulerAngles = new Vector3(this.rotatingElement.transform.localEulerAngles.x, this.rotatingElement.transform.localEulerAngles.y, this.rotatingElement.transform.localEulerAngles.z + this.rotatingSpeed * Time.deltaTime);
	}

	private IEnumerator ShowRoutine()
	{
		iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "isLocal", true, "time", 0.35f, "easeType", iTween.EaseType.easeOutCubic));
		yield return new WaitForSeconds(3f);
		iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.zero, "isLocal", true, "time", 0.35f, "easeType", iTween.EaseType.easeInCubic));
		yield return new WaitForSeconds(1f);
		UnityEngine.Object.Destroy(gameObject);
	}

	/// <summary>
	/// Disabling the object destroys it, so hiding the badge ends it early instead of pausing it.
	/// </summary>
	public void OnDisable()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
}
