// Stands in for the Facebook Unity SDK (Facebook.Unity): nobody is logged in, purchases are only logged.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IGraphResult { }
	public interface IAppRequestResult { }
	public interface IShareResult { }

	public static class FB
	{
		public static bool IsLoggedIn { get { return false; } }

		public static void LogPurchase(decimal logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			UnityEngine.Debug.Log("FB.LogPurchase " + logPurchase + " " + currency);
		}
	}
}
