// Small working replacement for the iTween library: ScaleTo eases transform.localScale on the frame loop.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInQuad, easeOutQuad, easeInCubic, easeOutCubic }

	private Vector3 from;
	private Vector3 to;
	private float duration;
	private float elapsed;
	private EaseType easeType;
	private bool stopped;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		foreach (iTween running in target.GetComponents<iTween>())
		{
			running.stopped = true;
			Destroy(running);
		}
		iTween tween = target.AddComponent<iTween>();
		tween.from = target.transform.localScale;
		tween.to = (Vector3)args["scale"];
		tween.duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		// A missing easeType means linear here, unlike iTween, whose default ease is easeOutExpo.
		tween.easeType = args.ContainsKey("easeType") ? (EaseType)args["easeType"] : EaseType.linear;
	}

	private void Update()
	{
		if (stopped)
			return;
		elapsed += Time.deltaTime;
		if (elapsed >= duration)
		{
			transform.localScale = to;
			stopped = true;
			Destroy(this);
			return;
		}
		float t = Ease(elapsed / duration);
		transform.localScale = from + (to - from) * t;
	}

	private float Ease(float t)
	{
		switch (easeType)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
			default: return t;
		}
	}
}
