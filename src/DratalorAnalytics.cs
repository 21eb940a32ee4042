/*
 * Defines analytics settings as nested serializable classes: service IDs, lists of hard and soft
 * currency names, and named sources and sinks, each tied to a currency. LoadSettings fills these
 * classes from a JSON text asset using Unity's JsonUtility.
 */
using System;
using System.Collections.Generic; 
using UnityEngine;

	public class DratalorAnalytics
	{
		public static DratalorAnalytics Instance;
		
		/// <summary>
		/// JsonUtility only fills public fields of classes marked Serializable, so every nested
		/// class that appears in the JSON carries the attribute.
		/// </summary>
		[System.Serializable]
		public class AnalyticsSettings
		{
			

			[System.Serializable]
			public class MyConfiguration
			{
				public string FirebaseId;
				public string FacebookId;
				public string GameAnalyticsId;
				
				
			}
			[System.Serializable]
			public class Currencies
			{
				public List<string> Hard = new List<string>();
				public List<string> Soft = new List<string>();
				
			}
			[System.Serializable]
			public class Source
			{
				public string Name;
				public string Currency;
				
				
			}
			[System.Serializable]
			public class Sink {
				public string Name;
				public string Currency;
				
				
			}
			public MyConfiguration Configuration = new MyConfiguration();
			
			public Currencies currencies = new Currencies();
			
			public List<Source> sources = new List<Source>();
			
			public List<Sink> sinks = new List<Sink>();
			
			
			static public bool LoadSettings()
			{
				// Resources.Load takes a path relative to a Resources folder, without the file
				// extension.
				string jsonTextFile = Resources.Load<TextAsset>("Analytics/DratalorAnalytics").ToString();
				Console.Log("jsontextfile: " + jsonTextFile);
				DratalorAnalytics.AnalyticsSettings settings = JsonUtility.FromJson<DratalorAnalytics.AnalyticsSettings>(jsonTextFile);
				
				Console.Log("settings:  is null? " + settings);
				// A true result only means the JSON produced an object; no field is checked.
				if (settings == null)
				{
					return false;
				}
			
				return true;
			}
			
			void ValidateSettings()
			{
			}
			
			
			public void LogSource(string name, float amount)
			{
				
				
			}
			
			public void LogDrain(string name, float amount)
			{
				
				
			}
			
		}
		
}
