/*
 * An asset that lists prefabs. GetPrefab returns the first prefab whose name matches exactly and
 * case-sensitively, or logs an error against this asset and returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabsHolder : ScriptableObject
{
    [SerializeField] private string folderPath;
	[SerializeField] private List<GameObject> prefabs;

	public GameObject GetPrefab(string prefabName)
	{
		var prefab = prefabs.Find(s => s.name.Equals(prefabName, System.StringComparison.Ordinal));
		if (prefab == null)
		{
			Debug.LogError("Prefab not found: " + prefabName, this);
		}
		return prefab;
	}
}
