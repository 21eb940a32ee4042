/*
 * Keeps one persistent GameObject per name across scene loads and destroys later objects with the
 * same name in Awake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MultiSingleton : MonoBehaviour
{
	public static MultiSingleton instance = null;
	
	static List<string> singletons = new List<string>();
	
	void Awake()
	{
		String selfName = this.gameObject.name;
		
		if (singletons.Contains(selfName) == false)
		{
			// instance keeps only the first survivor, whatever its name.
			if(instance == null)
				instance = this;
			
			singletons.Add (selfName);
			
			GameObject.DontDestroyOnLoad(this.gameObject);
		}
		else
		{
			GameObject.DestroyImmediate(this.gameObject);
		}
	}
}
