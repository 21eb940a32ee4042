// Stands in for the Facebook Unity SDK (Facebook.Unity): nobody is logged in unless the host is started with a stand-in account
// (FB.Account, the host's --facebook option), which the login, the Graph API, app requests and shares then answer from;
// purchases, requests and shares are written to the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { IEnumerable<string> To { get; } }
	public interface IShareResult : IResult { }

	public static class FB
	{
		/// <summary>The stand-in account, "ID:Name,FriendId:FriendName,...": the first pair is the user, the rest are the user's
		/// friends. Null (the default): there is no account, so a login is cancelled.</summary>
		public static string Account;

		static string s_userId;

		sealed class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
		{
			public string Error { get; set; }
			public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
			public bool Cancelled { get; set; }
			public IEnumerable<string> To { get; set; }
		}

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return s_userId != null; } }

		// The account's people as (id, name), the user first.
		static List<KeyValuePair<string, string>> People()
		{
			return (Account ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':', 2))
				.Select(p => new KeyValuePair<string, string>(p[0].Trim(), p.Length > 1 ? p[1].Trim() : "")).ToList();
		}

		static Dictionary<string, object> Person(KeyValuePair<string, string> p)
		{
			return new Dictionary<string, object> { ["id"] = p.Key, ["name"] = p.Value };
		}

		static Result NotLoggedIn() { return new Result { Error = "An active access token must be used to query information about the current user." }; }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		/// Logs the account's user in; without an account the login dialog is cancelled.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			var result = new Result();
			List<KeyValuePair<string, string>> people = People();
			if (!IsInitialized) result.Error = "FB.Init() has not been called";
			else if (people.Count == 0) result.Cancelled = true;
			else s_userId = people[0].Key;
			UnityEngine.Debug.Log("FB.LogInWithReadPermissions: " + (s_userId ?? "cancelled"));
			if (callback != null)
				callback(result);
		}

		public static void LogOut()
		{
			UnityEngine.Debug.Log("FB.LogOut " + s_userId);
			s_userId = null;
		}

		/// The Graph API: "/me" (the user's id and name) and "/me/friends" (data: the friends' ids and names).
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
		{
			Result result = IsLoggedIn ? new Result() : NotLoggedIn();
			List<KeyValuePair<string, string>> people = People();
			string path = query.Split('?')[0].Trim('/');
			if (result.Error == null)
			{
				if (path == "me") result.ResultDictionary = Person(people[0]);
				else if (path == "me/friends") result.ResultDictionary["data"] = people.Skip(1).Select(p => (object)Person(p)).ToList();
				else result.Error = "Unknown path components: /" + path;
			}
			if (callback != null)
				callback(result);
		}

		/// An app request: the friend picker sends it to the given ids, else to every friend of the account, less the
		/// excluded ones and up to maxRecipients.
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Result result = IsLoggedIn ? new Result() : NotLoggedIn();
			if (result.Error == null)
			{
				IEnumerable<string> ids = (to ?? People().Skip(1).Select(p => p.Key)).Except(excludeIds ?? Enumerable.Empty<string>());
				List<string> sent = ids.Take(maxRecipients ?? int.MaxValue).ToList();
				if (sent.Count == 0) result.Cancelled = true;
				else result.To = sent;
				UnityEngine.Debug.Log("FB.AppRequest \"" + title + "\": \"" + message + "\" to " + (sent.Count == 0 ? "nobody" : string.Join(", ", sent)));
			}
			if (callback != null)
				callback(result);
		}

		/// A post on the user's feed.
		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
			Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			Result result = IsLoggedIn ? new Result() : NotLoggedIn();
			if (result.Error == null)
				UnityEngine.Debug.Log("FB.FeedShare \"" + linkName + "\" | " + linkCaption + " | " + linkDescription + " | " + link + " | " + picture);
			if (callback != null)
				callback(result);
		}

		public static void LogPurchase(decimal logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			UnityEngine.Debug.Log("FB.LogPurchase " + logPurchase + " " + currency);
		}
	}
}
