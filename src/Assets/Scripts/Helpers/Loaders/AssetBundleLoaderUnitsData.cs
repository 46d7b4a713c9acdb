/*
 * Loads unit data bundles by creature type and first loads any bundle that the type depends on,
 * with one dependency set up in the constructor: z_nakedRun needs z_naked. A type that is the
 * target of a dependency always keeps its compressed data, so its AssetBundle stays loaded until
 * that type is unloaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AssetBundleLoaderUnitsData : AssetBundleLoader<CreatureTemplate.CreatureType, UnitDataScriptableObject>
{
	public AssetBundleLoaderUnitsData(string pathPrefix) : base(pathPrefix)
	{
		this.dependencies.Add(CreatureTemplate.CreatureType.z_nakedRun, CreatureTemplate.CreatureType.z_naked);
	}

	public override UnitDataScriptableObject LoadBundle(CreatureTemplate.CreatureType bundleName, bool unloadCompressedData)
	{
		if (this.dependencies.Values.Contains(bundleName))
		{
			unloadCompressedData = false;
		}
		CreatureTemplate.CreatureType key = CreatureTemplate.CreatureType.None;
		if (this.dependencies.TryGetValue(bundleName, out key))
		{
			// The recursive call goes through this override, so the dependency's own rules apply,
			// e.g. loading z_nakedRun first loads z_naked with unloadCompressedData forced to
			// false.
			this.LoadBundle(key, unloadCompressedData);
		}
		return base.LoadBundle(bundleName, unloadCompressedData);
	}

	private SortedDictionary<CreatureTemplate.CreatureType, CreatureTemplate.CreatureType> dependencies = new SortedDictionary<CreatureTemplate.CreatureType, CreatureTemplate.CreatureType>();
}
