/*
 * Wraps the Facebook Unity SDK in a lazily created singleton. The first Init call starts the SDK,
 * and later calls only log an app activation. The login, profile and user-id calls expect the SDK
 * to be initialized.
 */
using System;
using Facebook.Unity;
using UnityEngine;

namespace Calvovo.Managers
{
	public class FacebookManager
	{
		private static FacebookManager instance = null;
		public static FacebookManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new FacebookManager();
				}
				return instance;
			}
		}

		public void Init()
		{
			if (!FB.IsInitialized)
			{
				// InitCallback runs when setup finishes; OnHideUnity runs when the SDK overlay
				// hides or shows the game.
				FB.Init(InitCallback, OnHideUnity);
			}
			else
			{
				FB.ActivateApp();
			}
		}
		
		private void OnHideUnity(bool isGameShown)
		{
			if (!isGameShown)
			{
				// Pause the game - we will need to hide
				Time.timeScale = 0;
			}
			else
			{
				// Resume the game - we're getting focus again
				Time.timeScale = 1;
			}
		}

		private void InitCallback ()
		{
			if (FB.IsInitialized)
			{
				// Signal an app activation App Event
				FB.ActivateApp();
				Debug.Log("Initialize the Facebook SDK : OK");
			}
			else 
			{
				Debug.Log("Failed to Initialize the Facebook SDK");
			}
		}

		public void Login(FacebookDelegate<ILoginResult> callback)
		{
			// The scope setting is one comma-separated string, and each part becomes a read
			// permission.
			string[] readArray=AppSettings.FbScopeList.Split(',');
			FB.LogInWithReadPermissions(readArray, callback);
		}
		
		public void GetMyProfile(FacebookDelegate<IGraphResult> callback)
		{
			FB.API("/me?fields=first_name,last_name,birthday,gender,email,age_range", HttpMethod.GET, callback);

		}

		public string GetFuid() {
			// Reads the current access token, so a login must have succeeded first.
			return AccessToken.CurrentAccessToken.UserId;
		}

		public bool IsInitialized() {
			return FB.IsInitialized;
		}

		public bool IsLoggedIn() {
			return FB.IsLoggedIn;
		}

	}
}
