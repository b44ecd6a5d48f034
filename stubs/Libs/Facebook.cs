// Stand-in for the Facebook.Unity sign-in service, plain: init and login succeed locally, "/me" answers from FB.Profile,
// the profile of a local account (a test may set its own).
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }

	public interface IGraphResult : IResult
	{
		IDictionary<string, object> ResultDictionary { get; }
	}

	internal class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB
	{
		public static Dictionary<string, object> Profile = new Dictionary<string, object> {
			{ "first_name", "Camille" }, { "last_name", "Durand" }, { "email", "camille.durand@exemple.fr" },
			{ "gender", "female" }, { "birthday", "04/12/1988" }
		};

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			Engine.Post(() => {
				IsInitialized = true;
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		/// <summary>
		/// Empty in this stub, while the Facebook SDK logs an app activation event here.
		/// </summary>
		public static void ActivateApp()
		{
		}

		/// <summary>
		/// Ignores the permissions and shows no dialog: login always succeeds with a fixed user id,
		/// where the Facebook SDK asks the user and can report a cancel or an error.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			Engine.Post(() => {
				AccessToken.CurrentAccessToken = new AccessToken { UserId = "10000000001" };
				if (callback != null)
					callback(new Result { RawResult = "{\"user_id\":\"10000000001\"}" });
			});
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
		{
			Engine.Post(() => {
				Result result = new Result { ResultDictionary = new Dictionary<string, object>() };
				if (!IsLoggedIn)
					result.Error = "Not logged in";
				else if (!query.StartsWith("/me"))
					result.Error = "Unsupported query " + query;
				else
					result.ResultDictionary = new Dictionary<string, object>(Profile);
				result.RawResult = result.Error == null ? JsonSerializer.Serialize(result.ResultDictionary) : "{\"error\":\"" + result.Error + "\"}";
				if (callback != null)
					callback(result);
			});
		}
	}
}
