/*
 * Base for readers that pull one kind of item out of a config dictionary whose keys share
 * ItemPrefix. Subclasses implement ClearLoadedItems and may override LoadItems and PostLoadItems,
 * and every lookup goes through TryGetDictionaryValue, which prefers a key with an environment
 * suffix over the plain one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public abstract class CommonReader
{
	public string ItemPrefix { get; private set; }

	const string KEY_SUFFIX_DEV = "@dev";
	const string KEY_SUFFIX_PRODTEST = "@prodtest";

	public CommonReader(string itemPrefix)
	{
		ItemPrefix = itemPrefix;
	}

	public abstract void ClearLoadedItems();

	public virtual bool LoadItems(Dictionary<string, object> dict)
	{
		return false;
	}

	public virtual void PostLoadItems()
	{
	}

	[Obsolete("Use LoadItems instead")]
	public virtual bool LoadItem(string unparsedKey, object value)
	{
		return true; //Return true if we want to get value directly, false if we want to get the whole dictionary
	}

	/// <summary>
	/// ItemPrefix is prepended with no separator, so prefix "unit." and key "hp" look up "unit.hp".
	/// </summary>
	protected object GetPrefixedValue(Dictionary<string, object> dict, string keyToPrefix, object defaultValue = null, bool warn = true)
	{
		return GetValue(dict, ItemPrefix + keyToPrefix, defaultValue, warn);
	}

	public object GetValue(Dictionary<string, object> dict, string key, object defaultValue = null, bool warn = true)
	{
		object value;
		if (TryGetDictionaryValue(dict, key, out value))
		{
			return value;
		}
		else
		{
			if (warn)
			{
				Debug.LogWarning(string.Format("key {0} not found", key));
			}

			return defaultValue;
		}
	}

	/// <summary>
	/// A found value is cast straight to a dictionary, so any other stored type throws
	/// InvalidCastException; a missing key returns null.
	/// </summary>
	protected Dictionary<string, object> GetValues(Dictionary<string, object> dict, string key, bool warn = true)
	{
		object list;
		if (TryGetDictionaryValue(dict, key, out list))
		{
			Dictionary<string, object> view = (Dictionary<string, object>)list;

			return view;
		}
		else if (warn)
		{
			Debug.LogWarning(string.Format("key {0} not found", key));
		}

		return null;
	}

	bool TryGetDictionaryValue(Dictionary<string, object> dict, string keyWithoutSuffix, out object value)
	{
		if (Game.IsProductionTesting)
		{
			if (dict.TryGetValue(keyWithoutSuffix + KEY_SUFFIX_PRODTEST, out value))
			{
				return true;
			}
		}
		else if (Game.IsDevelopment)
		{
			if (dict.TryGetValue(keyWithoutSuffix + KEY_SUFFIX_DEV, out value))
			{
				return true;
			}
		}
		
		return dict.TryGetValue(keyWithoutSuffix, out value);
	}


}
