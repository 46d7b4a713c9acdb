/*
 * Loads one Unity AssetBundle per key from the streaming-assets folder, takes the bundle's main
 * asset of type V, and caches it in a sorted dictionary under the key's lowercased string.
 * LoadBundle checks the cache first and otherwise calls LoadEntry, which reads the file, logs how
 * long it took and can release the bundle's compressed data at once. UnloadBundle and UnloadAll
 * call each entry's own Unload and drop it from the cache, and Dispose runs UnloadAll. The editor
 * branch throws, and DirectAssetsLoading returns false, so the file branch is the one taken.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Plugins;
using UnityEngine;

public class AssetBundleLoader<K, V> : IDisposable where V : UnityEngine.Object
{
	public AssetBundleLoader(string pathPrefix)
	{
		// The short prefix is used only in log text, while the full prefix gives the file path,
		// e.g. prefix "units" and key "Soldier" give
		// streamingAssetsPath/AssetBundles/units/soldier.
		this.pathPrefixShort = pathPrefix + "/";
		this.pathPrefix = Application.streamingAssetsPath + "/AssetBundles/" + pathPrefix + "/";
	}

	private static bool DirectAssetsLoading
	{
		get
		{
			return false;
		}
	}

	public virtual V LoadBundle(K key, bool unloadCompressedData = true)
	{
		string value = key.ToString();
		// Keys whose strings differ only in case share one cache entry and one file name.
		string key2 = value.ToLowerInvariant();
		AssetBundleLoader<K, V>.IEntry entry;
		if (!this.loadedBundles.TryGetValue(key2, out entry))
		{
			if (AssetBundleLoader<K, V>.DirectAssetsLoading)
			{
				entry = this.LoadEditorEntry(key2);
			}
			else
			{
				// A cached key returns its earlier asset, and unloadCompressedData is then
				// ignored.
				entry = this.LoadEntry(key2, unloadCompressedData);
			}
			// The entry is added only after a successful load, so a key whose load threw is
			// retried on the next call.
			this.loadedBundles.Add(key2, entry);
		}
		return entry.MainAsset;
	}

	private AssetBundleLoader<K, V>.Entry LoadEntry(string bundleName, bool unloadCompressedData)
	{
		string path = this.pathPrefix + bundleName;
		Stopwatch stopwatch = Stopwatch.StartNew();
		AssetBundle assetBundle = AssetBundle.LoadFromFile(path);
		stopwatch.Stop();
		if (assetBundle == null)
		{
			throw new Exception("AssetBundle not found at path '" + path + "'");
		}
		// The duration is printed as whole seconds, a dot and milliseconds padded to three digits,
		// e.g. 1.045 s gives "1.045" and 7 ms gives "0.007".
		IOSLogger.Log(string.Format("Loaded bundle {0}. Duration {1}.{2}", this.pathPrefixShort + bundleName, (int)stopwatch.Elapsed.TotalSeconds, stopwatch.Elapsed.Milliseconds.ToString("D3")));
		// The bundle must contain an asset named exactly like the lowercased key and assignable to
		// V, or this throws.
		V mainAsset = assetBundle.LoadAsset<V>(bundleName);
		if (mainAsset == null)
		{
			throw new Exception("Failed to load bundle for id " + bundleName);
		}
		if (unloadCompressedData)
		{
			// Unload(false) frees the bundle but keeps mainAsset alive, and the Entry records this
			// so its Unload leaves the bundle alone.
			assetBundle.Unload(false);
		}
		return new AssetBundleLoader<K, V>.Entry(assetBundle, mainAsset, unloadCompressedData);
	}

	private AssetBundleLoader<K, V>.EditorEntry LoadEditorEntry(string bundleName)
	{
		throw new Exception("AssetBundleLoader. Failed to load EditorEntry: " + bundleName);
	}

	public void UnloadBundle(K key, bool checkExists)
	{
		string value = key.ToString();
		string text = value.ToLowerInvariant();
		if (!this.loadedBundles.ContainsKey(text))
		{
			// With checkExists set, a key that is not loaded is a silent no-op; otherwise it
			// throws.
			if (checkExists)
			{
				return;
			}
			throw new Exception("UnloadBundle(). Bundle not loaded: " + text);
		}
		else
		{
			AssetBundleLoader<K, V>.IEntry entry = this.loadedBundles[text];
			UnityEngine.Debug.Log("Unloading bundle " + this.pathPrefixShort + entry.MainAsset.name);
			entry.Unload();
			this.loadedBundles.Remove(text);
			return;
		}
	}

	public void UnloadAll()
	{
		foreach (AssetBundleLoader<K, V>.IEntry entry in this.loadedBundles.Values)
		{
			UnityEngine.Debug.Log("Unloading bundle " + this.pathPrefixShort + entry.MainAsset.name);
			entry.Unload();
		}
		// The dictionary is cleared after the loop, since removing entries while enumerating
		// Values would throw.
		this.loadedBundles.Clear();
	}

	public void Dispose()
	{
		this.UnloadAll();
	}

	public const string DirectAssetsLoadingKey = "PRILEVIO/Direct assets loading";

	private string pathPrefixShort;

	private string pathPrefix;

	private SortedDictionary<string, AssetBundleLoader<K, V>.IEntry> loadedBundles = new SortedDictionary<string, AssetBundleLoader<K, V>.IEntry>();

	private interface IEntry
	{
		V MainAsset { get; }

		void Unload();
	}

	private class Entry : AssetBundleLoader<K, V>.IEntry
	{
		private AssetBundle bundle;

		private bool compressedDataWasUnloaded;

		public Entry(AssetBundle bundle, V mainAsset, bool compressedDataWasUnloaded)
		{
			this.bundle = bundle;
			this.MainAsset = mainAsset;
			this.compressedDataWasUnloaded = compressedDataWasUnloaded;
		}

		public V MainAsset { get; private set; }

		public void Unload()
		{
			if (!this.compressedDataWasUnloaded)
			{
				// Only a bundle still held is released here, with true, which also destroys the
				// objects loaded from it.
				this.bundle.Unload(true);
			}
		}
	}

	private class EditorEntry : AssetBundleLoader<K, V>.IEntry
	{
		public EditorEntry(V mainAsset)
		{
			this.MainAsset = mainAsset;
		}

		public V MainAsset { get; private set; }

		public void Unload()
		{
			// Only the reference is dropped.
			this.MainAsset = (V)((object)null);
		}
	}
}
