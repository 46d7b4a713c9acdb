/*
 * Merges a local and a remote record when a sync conflict arises. A record whose key is "json", in
 * any letter case, is parsed on both sides as a JSON object and merged property by property.
 * Properties found on one side only are kept unchanged, and shared ones are combined by a rule
 * chosen from the property name's suffix. Any other record is settled whole by its modification
 * date. The two objects given to the constructor are read only by the accumulating rule, which
 * needs each value as it stood at the last sync.
 */
using Amazon.CognitoSync.SyncManager;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ConflictResolver
{
	public ConflictResolver(JObject lastSyncAccData, JObject defaults)
	{
		this.lastSyncAccData = lastSyncAccData;
		this.defaults = defaults;
	}

	/// <summary>
	/// Parse errors are logged. Empty, null or unparsable text, including JSON that is not an
	/// object, yields an empty object, so a damaged side simply adds no properties to the merge.
	/// </summary>
	private static JObject GetJObjectFromJsonString(string json)
	{
		JObject result = null;
		if (!string.IsNullOrEmpty(json))
		{
			try
			{
				result = JObject.Parse(json);
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
		if (result == null)
		{
			result = new JObject();
		}
		return result;
	}


	public Record ResolveConflict(SyncConflict conflict)
	{
		if (conflict.Key.Equals("json", StringComparison.OrdinalIgnoreCase))
		{
			return this.ResolveJsonConflict(conflict);
		}
		return ConflictResolver.ResolveGeneralConflict(conflict);
	}

	/// <summary>
	/// Returns true only when every token has exactly the given type. An integer and a float do not
	/// match each other, so a mixed pair falls through to the caller's fallback.
	/// </summary>
	private static bool CheckTokensType(JTokenType type, params JToken[] tokens)
	{
		foreach (JToken jtoken in tokens)
		{
			if (jtoken.Type != type)
			{
				return false;
			}
		}
		return true;
	}

	private static Record ResolveGeneralConflict(SyncConflict conflict)
	{
		Record localRecord = conflict.LocalRecord;
		Record remoteRecord = conflict.RemoteRecord;
		// The later modification wins. On equal dates the remote record is kept, and with no
		// remote record the local one is kept.
		if (remoteRecord == null || localRecord.LastModifiedDate.Value.CompareTo(remoteRecord.LastModifiedDate) > 0)
		{
			return conflict.ResolveWithLocalRecord();
		}
		return conflict.ResolveWithRemoteRecord();
	}

	private Record ResolveJsonConflict(SyncConflict conflict)
	{
		Record localRecord = conflict.LocalRecord;
		Record remoteRecord = conflict.RemoteRecord;
		if (remoteRecord == null)
		{
			return conflict.ResolveWithLocalRecord();
		}
		JObject localJson = ConflictResolver.GetJObjectFromJsonString(localRecord.Value);
		JObject remoteJson = ConflictResolver.GetJObjectFromJsonString(remoteRecord.Value);
		List<string> localKeys = (from p in localJson.Properties()
		select p.Name).ToList<string>();
		List<string> remoteKeys = (from p in remoteJson.Properties()
		select p.Name).ToList<string>();
		// Except and Intersect split the names into three disjoint groups, so every key is added
		// to the result exactly once.
		List<string> localOnlyKeys = localKeys.Except(remoteKeys).ToList<string>();
		List<string> remoteOnlyKeys = remoteKeys.Except(localKeys).ToList<string>();
		List<string> commonKeys = localKeys.Intersect(remoteKeys).ToList<string>();
		// The output lists shared keys first, then local-only keys, then remote-only keys.
		JObject resolved = new JObject();
		foreach (string key in commonKeys)
		{
			JToken localToken = localJson[key];
			JToken remoteToken = remoteJson[key];
			JToken value = this.ResolveJTokenConflict(key, localToken, remoteToken);
			resolved.Add(key, value);
		}
		foreach (string localKey in localOnlyKeys)
		{
			resolved.Add(localKey, localJson[localKey]);
		}
		foreach (string remoteKey in remoteOnlyKeys)
		{
			resolved.Add(remoteKey, remoteJson[remoteKey]);
		}
		string newValue = resolved.ToString(Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonConverter[0]);
		Debug.Log("ConflictResolver.ResolveJsonConflict, resolvedString: " + newValue);
		return conflict.ResolveWithValue(newValue);
	}

	/// <summary>
	/// Suffix matching is case-sensitive and checked in this order. A name with none of these
	/// suffixes, or with one in another case, takes the maximum rule; _sel always keeps the local
	/// value.
	/// </summary>
	private JToken ResolveJTokenConflict(string key, JToken localValue, JToken remoteValue)
	{
		if (key.EndsWith("_acc"))
		{
			return this.ResolveConflictAsAccumulative(key, localValue, remoteValue);
		}
		if (key.EndsWith("_sel"))
		{
			return localValue;
		}
		if (key.EndsWith("_lst"))
		{
			return this.ResolveConflictWithUnionList(key, localValue, remoteValue);
		}
		if (key.EndsWith("_min"))
		{
			return ResolveConflictWithMinimum(key, localValue, remoteValue);
		}
		return ResolveConflictWithMaximum(key, localValue, remoteValue);
	}

	/// <summary>
	/// Adds the local change since the last sync onto the remote value. The last-synced value comes
	/// from lastSyncAccData, or else from defaults. Example: last sync 100, local 130 and remote
	/// 150 give 150 + (130 - 100) = 180. All three values must be integers, or all floats (computed
	/// in float precision); otherwise the remote value is kept and a warning is logged.
	/// </summary>
	private JValue ResolveConflictAsAccumulative(string key, JToken local, JToken remote)
	{
		JToken lastSync = this.lastSyncAccData[key];
		if (lastSync == null)
		{
			lastSync = this.defaults[key];
		}
		JValue jvalue;
		bool handled = true;
		if (CheckTokensType(JTokenType.Integer, new JToken[]
		{
			local,
			remote,
			lastSync
		}))
		{
			long value = (long)remote + ((long)local - (long)lastSync);
			jvalue = new JValue(value);
		}
		else if (CheckTokensType(JTokenType.Float, new JToken[]
		{
			local,
			remote,
			lastSync
		}))
		{
			float floatValue = (float)remote + ((float)local - (float)lastSync);
			jvalue = new JValue(floatValue);
		}
		else
		{
			handled = false;
			jvalue = (JValue)remote;
		}
		if (handled)
		{
			Debug.Log(string.Format("ConflictResolver.ResolveConflictAsAccumulative, key {0}, local {1}, remote {2}, lastSync {3}, resolved {4}", new object[]
			{
				key,
				local,
				remote,
				lastSync,
				jvalue
			}));
		}
		else
		{
			Debug.LogWarning(string.Format("ConflictResolver.ResolveConflictAsAccumulative, key {0}, type is not int or float, local {1}, remote {2}, lastSync {3}, resolved {4}", new object[]
			{
				key,
				local,
				remote,
				lastSync,
				jvalue
			}));
		}
		return jvalue;
	}

	/// <summary>
	/// Treats each side as a comma-separated string, and a non-string side counts as empty. It
	/// drops empty entries and joins the union without duplicates, local entries first: "a,b" and
	/// "b,c,," give "a,b,c".
	/// </summary>
	private JToken ResolveConflictWithUnionList(string key, JToken local, JToken remote)
	{
		string localText = (local.Type == JTokenType.String) ? ((string)local) : string.Empty;
		string remoteText = (remote.Type == JTokenType.String) ? ((string)remote) : string.Empty;
		string[] first = localText.Split(new char[]
		{
			','
		}, StringSplitOptions.RemoveEmptyEntries);
		string[] second = remoteText.Split(new char[]
		{
			','
		}, StringSplitOptions.RemoveEmptyEntries);
		string[] array = first.Union(second).ToArray<string>();
		string value = string.Join(",", array);
		return new JValue(value);
	}

	/// <summary>
	/// Two integers or two floats give the larger value, and two booleans give true if either is
	/// true. Any other pairing keeps the remote value and logs a warning. Example: 5 and 7 give 7.
	/// </summary>
	private JToken ResolveConflictWithMaximum(string key, JToken local, JToken remote)
	{
		JToken jtoken;
		bool handled = true;
		if (CheckTokensType(JTokenType.Integer, new JToken[]
		{
			local,
			remote
		}))
		{
			long value = Math.Max((long)local, (long)remote);
			jtoken = new JValue(value);
		}
		else if (CheckTokensType(JTokenType.Float, new JToken[]
		{
			local,
			remote
		}))
		{
			float floatValue = Math.Max((float)local, (float)remote);
			jtoken = new JValue(floatValue);
		}
		else if (CheckTokensType(JTokenType.Boolean, new JToken[]
		{
			local,
			remote
		}))
		{
			bool boolValue = (bool)local || (bool)remote;
			jtoken = new JValue(boolValue);
		}
		else
		{
			handled = false;
			jtoken = remote;
		}
		if (handled)
		{
			Debug.Log(string.Format("ConflictResolver.ResolveConflictWithMaximum, key {0}, local {1}, remote {2}, resolved {3}", new object[]
			{
				key,
				local,
				remote,
				jtoken
			}));
		}
		else
		{
			Debug.LogWarning(string.Format("ConflictResolver.ResolveConflictWithMaximum, key {0}. Type is not int, float or bool. local {1}, remote {2}, resolved {3}", new object[]
			{
				key,
				local,
				remote,
				jtoken
			}));
		}
		return jtoken;
	}

	/// <summary>
	/// Mirrors the maximum rule: two numbers give the smaller value, and two booleans give true
	/// only if both are true. Other pairings keep the remote value.
	/// </summary>
	private JToken ResolveConflictWithMinimum(string key, JToken local, JToken remote)
	{
		JToken jtoken;
		bool handled = true;
		if (CheckTokensType(JTokenType.Integer, new JToken[]
		{
			local,
			remote
		}))
		{
			long value = Math.Min((long)local, (long)remote);
			jtoken = new JValue(value);
		}
		else if (CheckTokensType(JTokenType.Float, new JToken[]
		{
			local,
			remote
		}))
		{
			float floatValue = Math.Min((float)local, (float)remote);
			jtoken = new JValue(floatValue);
		}
		else if (CheckTokensType(JTokenType.Boolean, new JToken[]
		{
			local,
			remote
		}))
		{
			bool boolValue = (bool)local && (bool)remote;
			jtoken = new JValue(boolValue);
		}
		else
		{
			handled = false;
			jtoken = remote;
		}
		if (handled)
		{
			Debug.Log(string.Format("ConflictResolver.ResolveConflictWithMinimum, key {0}, local {1}, remote {2}, resolved {3}", new object[]
			{
				key,
				local,
				remote,
				jtoken
			}));
		}
		else
		{
			Debug.LogWarning(string.Format("ConflictResolver.ResolveConflictWithMinimum, key {0}. Type is not int, float or bool. local {1}, remote {2}, resolved {3}", new object[]
			{
				key,
				local,
				remote,
				jtoken
			}));
		}
		return jtoken;
	}

	/// <summary>
	/// Values of accumulating keys as of the last sync, looked up first by
	/// ResolveConflictAsAccumulative.
	/// </summary>
	private JObject lastSyncAccData;

	/// <summary>
	/// Fallback base for an accumulating key that is absent from lastSyncAccData.
	/// </summary>
	private JObject defaults;
}
