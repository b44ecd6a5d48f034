// Stand-in for a rewarded-video ad network, plain: a request fills in a later frame when HasFill; a shown video is watched to the end.
using System;
using UnityEngine;

public static class RewardedVideoNetwork
{
	public static bool HasFill = true;
	public static bool IsReady { get; private set; }

	public static void Load(Action<bool> onLoaded)
	{
		Engine.Post(() => {
			bool filled = HasFill;
			if (filled)
				IsReady = true;
			if (onLoaded != null)
				onLoaded(filled);
		});
	}

	public static void Show(Action<bool> onFinished)
	{
		bool watched = IsReady;
		IsReady = false;
		Engine.Post(() => {
			if (onFinished != null)
				onFinished(watched);
		});
	}
}
