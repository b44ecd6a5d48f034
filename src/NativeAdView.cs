/*
 * Requests native ads for a placement and shows them in one of two layouts: a single-ad tab,
 * preferring an incentivized ad, or a daily tab that lists three apps. The request callback picks
 * a layout, fills its texts and starts icon downloads. The view is made visible through
 * ActivateAd, either when an icon finishes loading or right away when nothing has to load. One
 * second after it appears, the coroutine confirms whichever ads are held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NativeAdView : MonoBehaviour
{
    public string placementName;

    public GameObject tabIncent;
    public Text textTitle;
    public Text textDesc;
    public Text textIncent;
    public Button btnAction;
    public RawImage icon;

    public GameObject tabDaily;
    public Text textDaily;
    public GameObject[] dailyApps;

    NativeAd incentAd;
    NativeAd[] dailyAds;

    void Start()
    {
        // The view stays hidden until an ad is ready; ActivateAd shows it again.
        gameObject.SetActive(false);
    }

    public void RequestAd()
    {
        // Both are cleared so clicks and confirms cannot reach ads from an earlier request.
        incentAd = null;
        dailyAds = null;
        AdvertisementManager.Instance.RequestNativeAd(placementName, OnGetNativeAds);
    }

    void OnGetNativeAds(List<NativeAd> ads = null)
    {
        if (ads != null && ads.Count > 0)
        {
            foreach (NativeAd ad in ads)
            {
                if (ad.IsIncent)
                {
                    incentAd = ad;
                    break;
                }
            }

            // With no incentivized ad, a list of fewer than three ads (for example 2) falls back
            // to ads[0] in the single-ad tab. Three or more ads go to the daily tab, which reads
            // ads[0] to ads[2].
            if (incentAd == null && ads.Count < 3)
                incentAd = ads[0];

            if (incentAd != null)
            {
                tabDaily.SetActive(false);
                tabIncent.SetActive(true);
                textIncent.text = string.Format("text.nativead.incent".Localize(), incentAd.RewardGrids);
                // The reward line only shows for incentivized ads, since the fallback ad can also
                // land here.
                textIncent.gameObject.SetActive(incentAd.IsIncent);
                textTitle.text = incentAd.Title;
                textDesc.text = incentAd.Desc;
                btnAction.GetComponentInChildren<Text>(true).text = incentAd.ActionText;

                if (!string.IsNullOrEmpty(incentAd.IconUrl))
                {
                    // The target RawImage is passed through the load parameter so the shared
                    // OnIconLoaded knows which image to fill.
                    Dictionary<string, object> dico = new Dictionary<string, object>();
                    dico.Add("img", icon);

                    LeanLoader.load(incentAd.IconUrl,
                        new LLOptions()
                        .setUseCache(false)
                        .setOnLoad(OnIconLoaded)
                        .setOnLoadParam(dico)
                    );
                }
                else
                    ActivateAd();
            }
            else
            {
                tabDaily.SetActive(true);
                tabIncent.SetActive(false);

                dailyAds = new NativeAd[3];
                for (int i = 0; i < 3; i++)
                {
                    dailyAds[i] = ads[i];
                    dailyApps[i].GetComponentInChildren<Text>(true).text = dailyAds[i].Title;

                    if (!string.IsNullOrEmpty(dailyAds[i].IconUrl))
                    {
                        Dictionary<string, object> dico = new Dictionary<string, object>();
                        dico.Add("img", dailyApps[i].GetComponentInChildren<RawImage>(true));

                        LeanLoader.load(dailyAds[i].IconUrl,
                        new LLOptions()
                            .setUseCache(false)
                            .setOnLoad(OnIconLoaded)
                            .setOnLoadParam(dico)
                        );
                    }
                }

                // The daily tab appears without waiting for its icons; each later icon load calls
                // ActivateAd, which does nothing once the view is active.
                ActivateAd();
            }
        }
    }

    void OnIconLoaded(Texture2D tex, Dictionary<string, object> dico)
    {
        // Both load calls store the image under the key "img".
        RawImage icon = dico["img"] as RawImage;
        icon.texture = tex;

        ActivateAd();
    }

    public void OnAdClicked()
    {
        if (incentAd != null)
            incentAd.Click();
    }

    /// <summary>
    /// The three daily buttons map to indices 0, 1 and 2, in the order the ads were taken from the
    /// list.
    /// </summary>
    public void OnDailyAd1Clicked()
    {
        if (dailyAds != null)
            dailyAds[0].Click();
    }

    public void OnDailyAd2Clicked()
    {
        if (dailyAds != null)
            dailyAds[1].Click();
    }

    public void OnDailyAd3Clicked()
    {
        if (dailyAds != null)
            dailyAds[2].Click();
    }

    void ActivateAd()
    {
        // Several icon callbacks may arrive, but only the first one to find the view inactive
        // starts the confirm routine.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            StartCoroutine(ConfirmRoutine());
        }
    }

    IEnumerator ConfirmRoutine()
    {
        yield return new WaitForSeconds(1f);
        if (incentAd != null)
            incentAd.Confirm();

        if (dailyAds != null)
        {
            foreach (var ad in dailyAds)
            {
                ad.Confirm();
            }
        }
    }
}
