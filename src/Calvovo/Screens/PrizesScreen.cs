/*
 * Lists the server's prizes each time the screen is enabled: it empties the list, asks ApiManager
 * for game data, and on reply builds one row per ServerManager prize from prizeItemPrefab. Rows
 * get their text by matching child Text names, and their image is loaded asynchronously through
 * LeanLoader, with the target RawImage carried to the load callback in a dictionary. Back is
 * raised as an event, from the button or the Escape key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Calvovo.Managers;
using BestHTTP;

namespace Calvovo.Screens
{
	public class PrizesScreen : MonoBehaviour
	{
		public delegate void ScreenAction();

		public event ScreenAction OnBack;

		public GameObject prizeItemPrefab;

		public Transform prizesParent;

		static Dictionary<string, int> ranksBalls = new Dictionary<string, int>(){

		};

		void OnEnable() 
		{
			Clear ();
			// The reply's success flag and data are not read; the rows come from
			// ServerManager.Instance.Prizes, even when success is false.
			ApiManager.Instance.GetGameData (delegate(bool success, string jsonData) {
				StopAllCoroutines();
				StartCoroutine(FillData());
			});
		}
			
		/// <summary>
		/// Clears again because the screen may have been refilled between the request and this
		/// reply. One prize is added per frame, and a newer reply stops an older fill.
		/// </summary>
		IEnumerator FillData() 
		{
			Clear ();
			foreach(Prize prize in ServerManager.Instance.Prizes)
			{
				yield return new WaitForEndOfFrame ();
				AddItem (prize);
			}
		}

		void Clear() 
		{
			// The result includes prizesParent itself, which the check spares; Unity destroys the
			// children at the end of the frame, not immediately.
			foreach(Transform child in prizesParent.GetComponentsInChildren<Transform>())
			{
				if(child != prizesParent)
				{
					GameObject.Destroy(child.gameObject);
				}
			}
		}

		GameObject AddItem(Prize prize = null) 
		{
			GameObject go = GameObject.Instantiate(prizeItemPrefab);
			Text[] texts = go.GetComponentsInChildren<Text>();
			foreach(Text text in texts) 
			{
				// Each Text is filled by its object name; children with other names keep the
				// prefab's text.
				switch(text.name) 
				{
				case "TextBalls":
					// Rank is 1-based while DrawManager's tables are 0-based, e.g. rank 1 reads
					// entry 0; counts above 1 take the plural, e.g. 2 and 1 give "2 numéros + 1
					// signe".
					int nbBalls = DrawManager.ranksBalls[prize.Rank-1];
					int nbSigns = DrawManager.ranksZodiacs[prize.Rank-1];
					string ballsText = (nbBalls>1)?nbBalls+" numéros":nbBalls+" numéro";
					string signsText = (nbSigns>1)?nbSigns+" signes":nbSigns+" signe";
					text.text = ballsText + " + " + signsText;
					break;
				case "TextRank":
					text.text = "Rang "+prize.Rank;
					break;
				case "TextTitle":
					text.text = prize.Label;
					break;
				case "TextDesc":
					text.text = prize.Desc;
					break;
				}
			}
			LoadPreview (go.GetComponentInChildren<RawImage>(), prize);
			// SetParent keeps the world transform, which can change local scale, so scale is reset
			// to one afterwards.
			go.transform.SetParent (prizesParent);
			go.transform.localScale = Vector3.one;
			return go;
		}

		void LoadPreview(RawImage img, Prize prize)
		{
			// Without a URL no load starts and the row keeps the prefab's image.
			if (prize == null || prize.ImageUrl == null || prize.ImageUrl == string.Empty)
				return;
			
			// load preview
			Dictionary<string, System.Object> dico = new Dictionary<string, System.Object> ();
			dico.Add ("img", img);
			dico.Add ("prize", prize);

			// The dictionary comes back as the callback's second argument, which is how
			// OnPreviewLoaded finds the image to fill.
			LeanLoader.load (prize.ImageUrl, new LLOptions ().setUseCache (true).setCacheLife (86400*7).setOnLoad (OnPreviewLoaded).setOnLoadParam (dico));
		}

		void OnPreviewLoaded (Texture2D tex, Dictionary<string, System.Object> dico)
		{
			RawImage img = dico ["img"] as RawImage;
			// The row may have been destroyed by Clear before the texture arrived; Unity's
			// overloaded null check is false for destroyed objects, so no texture is set then.
			if (img != null)
			{
				img.texture = tex;
			}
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
			if(OnBack != null)
			{
				OnBack();	
			}
		}
	}
}
