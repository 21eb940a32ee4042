using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Reads one typed value from a JSON-style dictionary and returns def when the data is null or the
/// key is missing. Conversion errors throw, because nothing here catches them.
/// </summary>
public static class SerializeHelper<T>
{
	public static T TryDeserialize(Dictionary<string, object> data, string key, T def)
	{
		if (data != null)
		{
			object outValue = null;
			if (data.TryGetValue(key, out outValue))
			{
				if (typeof(T).IsEnum)
				{
					// Deserialize enums from string.
					T value = (T)Enum.Parse(typeof(T), (string)outValue);
					if (value != null)
						return value;
				}
				else if (!typeof(T).IsArray)
				{
					// Convert numbers, etc from object.
					return (T)Convert.ChangeType(outValue, typeof(T));
				}
				else 
				{
					// Array has been explicitly converted via cast from MiniJSon.
					T value = (T)outValue;
					if (value != null)
						return value;
				}
			}
		}
		
		return def;
	}	
}
