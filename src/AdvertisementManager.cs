/*
 * Serves two kinds of ads. Native ads are asked from the game's server through ApiManager, along
 * with placement, user, device, age and sex. Rewarded videos are loaded and shown through
 * RewardedVideoNetwork. A lazily made single instance holds the video load state: a loading flag
 * and a multicast delegate of waiting callers. Because of this, overlapping requests share one
 * load, and all of them get the same result when OnRewardedVideoLoaded runs.
 */
using System;
using System.Collections.Generic;
using Calvovo.Managers;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Native ads come from the game's server; rewarded videos from the ad network.
/// </summary>
public class AdvertisementManager
{
    /// <summary>
    /// Created on the first read of Instance.
    /// </summary>
    private static AdvertisementManager instance;

    // Callers waiting for the video being loaded; cancelling drops them all.
    private Action<bool> videoRequestCallbacks;
    /// <summary>
    /// True from the call to RewardedVideoNetwork.Load until OnRewardedVideoLoaded. While it is
    /// true, new requests only join the waiting list.
    /// </summary>
    private bool videoLoading;

    public static AdvertisementManager Instance {
        get {
            if (instance == null) {
                instance = new AdvertisementManager ();
            }
            return instance;
        }
    }

    public void Init ()
    {
        Debug.Log ("AdvertisementManager - Init()");
        RequestRewardedVideo ();
    }

    public void RequestNativeAd (string placement, Action<List<NativeAd>> callback)
    {
        var userData = new Dictionary<string, string> ();
        userData.Add ("placement", placement);
        userData.Add ("userId", UserManager.Instance.UserID.ToString ());
        userData.Add ("deviceId", ApiManager.Instance.GetDeviceId ());
        userData.Add ("age", ProfileManager.Instance.GetAge ().ToString ());
        userData.Add ("sex", ProfileManager.Instance.Sex ?? string.Empty);

        ApiManager.Instance.RequestNativeAd (userData, (bool success, string jsonData) => {
            // This stays null when the request fails, when the reply can't be parsed, or when it
            // has no adArr. In each of those cases the callback gets null, not an empty list.
            List<NativeAd> ads = null;
            if (success) {
                try {
                    // The empty array only gives DeserializeAnonymousType the shape of the reply:
                    // an object with an adArr array of NativeAd.
                    var definition = new { adArr = new NativeAd[0] };
                    var json = JsonConvert.DeserializeAnonymousType (jsonData, definition);
                    if (json.adArr != null) {
                        ads = new List<NativeAd> (json.adArr);
                    }
                }
                catch (Exception ex) {
                    Debug.LogWarning ("AdvertisementManager - RequestNativeAd() unreadable reply: " + ex.Message);
                }
            }
            Debug.Log ("AdvertisementManager - RequestNativeAd() placement=" + placement + " ads=" + (ads != null ? ads.Count.ToString () : "none"));
            // A view destroyed while the offers were on their way is not called back.
            if (callback == null || (callback.Target is UnityEngine.Object view && !view)) {
                return;
            }
            callback (ads);
        });
    }

    public bool HasCachedRewardedVideo {
        get {
            return RewardedVideoNetwork.IsReady;
        }
    }

    /// <summary>
    /// The callback gets true once a video is ready to show, false when none could be loaded.
    /// </summary>
    public void RequestRewardedVideo (Action<bool> callback = null)
    {
        // A ready video answers at once, without touching the waiting list.
        if (RewardedVideoNetwork.IsReady) {
            if (callback != null) {
                callback (true);
            }
            return;
        }

        // Adding a null callback leaves the list as it was, so Init still starts a load with no
        // caller waiting.
        videoRequestCallbacks += callback;
        if (videoLoading) {
            return;
        }

        Debug.Log ("AdvertisementManager - RequestRewardedVideo() loading");
        videoLoading = true;
        RewardedVideoNetwork.Load (OnRewardedVideoLoaded);
    }

    public void CancelVideoRequest ()
    {
        if (videoRequestCallbacks != null) {
            Debug.Log ("AdvertisementManager - CancelVideoRequest()");
        }
        // The load that is running is not stopped. When it ends, OnRewardedVideoLoaded finds no
        // callers and only clears the loading flag.
        videoRequestCallbacks = null;
    }

    /// <summary>
    /// The callback gets true when the video was watched to the end and its reward is due.
    /// </summary>
    public void ShowRewardedVideo (Action<bool> callback)
    {
        if (!RewardedVideoNetwork.IsReady) {
            Debug.Log ("AdvertisementManager - ShowRewardedVideo() no video ready");
            if (callback != null) {
                callback (false);
            }
            return;
        }

        Debug.Log ("AdvertisementManager - ShowRewardedVideo()");
        RewardedVideoNetwork.Show ((bool watched) => {
            Debug.Log ("AdvertisementManager - ShowRewardedVideo() watched=" + watched);
            if (callback != null) {
                callback (watched);
            }
        });
    }

    private void OnRewardedVideoLoaded (bool success)
    {
        Debug.Log ("AdvertisementManager - OnRewardedVideoLoaded() success=" + success);
        videoLoading = false;
        Action<bool> callbacks = videoRequestCallbacks;
        // The list is taken and cleared before the calls. A callback that requests again therefore
        // starts a fresh load instead of being answered from this one.
        videoRequestCallbacks = null;
        if (callbacks != null) {
            callbacks (success);
        }
    }
}
