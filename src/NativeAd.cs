/*
 * Holds one ad's display fields and links. Confirm sends a GET to the confirmation link with no
 * callbacks, and Click opens the click link through the platform's URL handler. Both do nothing
 * when their link is null or empty.
 */
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

public class NativeAd
{
	public NativeAd()
	{
	}
	
	public bool IsIncent { get; set; }
	public string Title { get; set; }
	public string BannerUrl { get; set; }
	public string IconUrl { get; set; }
	public string ClickUrl { get; set; }
	public string Id { get; set; }
	public string ConfirmUrl {get; set; }
	public string Source { get; set; }
	public float Price { get; set; }
	public string Desc { get; set; }
	public string ActionText {get; set; }
	public float AppRate { get; set; }
	public int RewardGrids { get; set; }

	public void Confirm()
	{
		if (!string.IsNullOrEmpty(ConfirmUrl))
		{
			ApiManager.Instance.DoRequest(ConfirmUrl, null, null, HTTPMethods.Get, false);
		}
	}

	public void Click()
	{
		if (!string.IsNullOrEmpty(ClickUrl))
		{
			Application.OpenURL(ClickUrl);
		}
	}
}
