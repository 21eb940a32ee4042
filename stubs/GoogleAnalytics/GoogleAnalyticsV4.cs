// Stands in for the Google Analytics v4 Unity plugin: hits are written to the log, nothing is sent.
using UnityEngine;

/// <summary>
/// Each Log method puts all its arguments into one Debug.Log line instead of a Google Analytics
/// hit.
/// </summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
	public static GoogleAnalyticsV4 instance;

	void Awake()
	{
		instance = this;
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log("GA event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
	}

	public void LogScreen(string title)
	{
		Debug.Log("GA screen: " + title);
	}

	public void LogItem(string transID, string name, string sku, string category, double price, long quantity)
	{
		Debug.Log("GA item: " + transID + " / " + name + " / " + sku + " / " + category + " / " + price + " x" + quantity);
	}

	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping)
	{
		Debug.Log("GA transaction: " + transID + " / " + affiliation + " / " + revenue + " / " + tax + " / " + shipping);
	}
}
