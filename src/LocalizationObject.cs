/*
 * Stores translation lists per key as an asset. FillDic maps list entries positionally onto a key
 * list, and Sort then rewrites the list in a new key order from that map.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[CreateAssetMenu]
[Serializable]
public class LocalizationsObject : ScriptableObject
{
	[SerializeField]
	public List<LocalizationObject> list = new List<LocalizationObject>();
}

[Serializable]
public class LocalizationObject
 {
	public string key;
	public List<string> list = new List<string>();
	private Dictionary<string, string> dic = new Dictionary<string, string>();
	
	public LocalizationObject(string key)
	{
		this.key = key;
	}
	
	public void FillDic( List<string> keys)
	{
		dic = new Dictionary<string, string>();
		for(int i = 0; i < keys.Count; i++)
		{
			// Keys beyond the list's length get an empty string unless the same key already has a
			// value.
			if(list.Count <= i)
			{
				if(!dic.ContainsKey(keys[i]))
					dic[keys[i]] = "";
			}else
				dic[keys[i]] = list[i];
		} 
	}
	
	/// <summary>
	/// Must follow FillDic with keys covering every key passed here, or the lookup throws.
	/// </summary>
	public void Sort(List<string> keys)
	{
		list.Clear();
		for(int i = 0; i < keys.Count; i++)
		{
			list.Add(dic[keys[i]]);
		}
	}
}
