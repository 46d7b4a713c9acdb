/*
 * Builds the selected bus on screen. It looks up the model for BusManager's current bus, loads the
 * skin prefab for the current paint from an asset bundle, spawns every equipped part into its
 * slot, then adds a shadow sprite. Two bundle loaders are created in Awake and disposed in
 * OnDestroy. spawnedParts and wheels record what is currently mounted, and RemovePart and part
 * death events keep them up to date. SqueezeBus re-spaces the depth of the whole skin hierarchy.
 */
using SkinSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BusPresenter : MonoBehaviour
{
	[SerializeField]
	private BusStorage storage;
	[SerializeField]
	private Sprite shadowSprite;

	private BusSkin skin;
	private BusModel model;
	private CarPartWheels wheels;
	private SpriteRenderer busShadow;

	/// <summary>
	/// Skin bundles are keyed by paint and part bundles by part id.
	/// </summary>
	private AssetBundleLoader<PaintManager.Paint, GameObject> bundleLoaderSkins;
	private AssetBundleLoader<CarPartId, GameObject> bundleLoaderParts;

	private List<CarPartBase> spawnedParts = new List<CarPartBase>();
	private PaintManager.Paint currentLoadedPaint;

	public BusSkin Skin { get { return skin; } }
	public BusModel Model { get { return model; } }
	public CarPartWheels Wheels { get { return wheels; } }
	public float ShadowZ { get; set; }

	private void Awake()
	{
		bundleLoaderSkins = new AssetBundleLoader<PaintManager.Paint, GameObject>("busskin");
		bundleLoaderParts = new AssetBundleLoader<CarPartId, GameObject>("busparts");
	}

	private void OnDestroy()
	{
		bundleLoaderSkins.Dispose();
		bundleLoaderParts.Dispose();
	}

	public void SpawnBus()
	{
		model = storage.GetModel(BusManager.Instance.CurrentBus);

		if (model == null)
		{
			Debug.LogError("Can't spawn bus, model not found: " + BusManager.Instance.CurrentBus);
			return;
		}

		// The old skin is destroyed and every skin bundle unloaded before the new one loads, so
		// only the current paint's skin stays in memory.
		if (skin != null)
		{
			Destroy(skin.gameObject);
		}

		bundleLoaderSkins.UnloadAll();
		Game.Instance.UnloadUnusedAssetsInNextFrame();


		// The skin must exist before SpawnAllParts runs, because SpawnPart parents each part
		// through it.
		skin = Instantiate(bundleLoaderSkins.LoadBundle(PaintManager.Instance.Current, true)).GetComponent<BusSkin>();
		skin.Init(this);
		skin.transform.SetParent(transform, false);

		SpawnAllParts();

		// shadow
		if (busShadow != null)
		{
			Destroy(busShadow.gameObject);
		}

		var go = new GameObject("BusShadow");
		busShadow = go.AddComponent<SpriteRenderer>();
		busShadow.sprite = shadowSprite;
		go.transform.SetParent(transform, false);
		// ShadowZ is read only here, so it must be set before SpawnBus to take effect.
		go.transform.localPosition = new Vector3(-151, -69, ShadowZ);
	}

	public void SpawnPart(OwnedPart part)
	{
		// A slot id of -1 means the part has no slot, so it is detached from the car instead of
		// being spawned.
		if (part.Slot_ID == -1)
		{
			Debug.LogError("Detected car part without slot. Unexpected situation. Part will be removed from car. Part: " + part.Id, this);
			part.SetNoCar();
			return;
		}

		CarPartSlot slot = model.SlotStorage.GetSlot(part.Slot_ID);

		if (slot == null)
		{
			Debug.LogError("Can't place part, because slot not found. Part will be removed from car and slot. Slot id: " + part.Slot_ID + "; Part: " + part.Id);
			part.SetNoCar();
			return;
		}

		var partPrefab = bundleLoaderParts.LoadBundle(part.Id, true);
		var carPart = Instantiate(partPrefab).GetComponent<CarPartBase>();
		carPart.Died += OnPartDied;

		skin.SetParentForPart(part, carPart, spawnedParts, false);
		// Parts in higher slots sit nearer the camera. For slot 5 this is -0.05, and with
		// Vector3.back the part moves by -1.05 in z on top of the slot's world position.
		var position = new Vector3(0, 0, -slot.Id / 100f);
		var additionalZOffset = Vector3.back;
		carPart.transform.localPosition += slot.transform.position + additionalZOffset + position;

		if (part.Category == CarPartCategory.BusWheels)
		{
			// If several wheel parts are equipped, the last one spawned is kept.
			wheels = carPart as CarPartWheels;
			skin.CreateLayerEffects();
		}
	}

	public void RemovePart(OwnedPart ownedPart)
	{
		// The matches are copied with ToList so that removing them from spawnedParts does not
		// disturb the enumeration.
		var spawnedPartsToRemove = spawnedParts.Where(p => p.OwnedPart == ownedPart).ToList();
		foreach (var part in spawnedPartsToRemove)
		{
			spawnedParts.Remove(part);

			if (wheels == part)
			{
				wheels = null;
			}

			Destroy(part.gameObject);
		}
	}

	private void SpawnAllParts()
	{
		// Spawn Parts
		CarId carId = BusManager.Instance.CurrentBus;
		var slots = model.SlotStorage.Slots;
		CarPartsManager.Instance.EquipPartsWithoutSlot(carId, slots);
		IEnumerable<OwnedPart> unlockedParts = CarPartsManager.Instance.GetEquippedParts(carId);

		// Parts from the previous bus are destroyed before the equipped parts are spawned again.
		foreach (var part in spawnedParts)
		{
			Destroy(part.gameObject);
		}

		spawnedParts.Clear();
		wheels = null;

		foreach (var part in unlockedParts)
		{
			SpawnPart(part);
		}

		// This check runs after all parts are spawned, so a bus with no equipped BusWheels part
		// fails here.
		if (wheels == null)
		{
			throw new Exception("BusPresenter.SpawnAllParts(): wheels not found");
		}
	}

	private void OnPartDied(CarPartBase part)
	{
		spawnedParts.Remove(part);
	}

	public void SqueezeBus()
	{
		SqueezeChilds(Skin.transform);
		Skin.CreateLayerEffects();
	}

	private void SqueezeChilds(Transform t)
	{
		// All descendants, including t itself and inactive objects, are sorted by world z and
		// given new z values in steps of 0.1 from t's z. With t at z 2 and three transforms, they
		// get 2.1, 2.2 and 2.3. The increment runs when ToDictionary enumerates the query.
		var interpolateValue = t.position.z;
		var sceneBusItems = t.GetComponentsInChildren<Transform>(true).OrderBy(c => c.position.z)
																  .Select(c => new
																  {
																	  transform = c,
																	  pos = (interpolateValue += 0.1f)
																  });
		var transformDict = sceneBusItems.ToDictionary(k => k.transform, k => k.pos);
		var items = new List<Transform>();

		items.Add(t);
		// This is a breadth-first walk, so each parent is moved before its children. Moving a
		// parent shifts its children, but each child's own absolute z is then written afterwards
		// and overrides that shift.
		while (items.Count > 0)
		{
			var co = items[0];
			items.RemoveAt(0);

			var childs = new List<Transform>();

			foreach (Transform item in co)
			{
				childs.Add(item);
			}

			items = items.Concat(childs).ToList();

			if (transformDict.ContainsKey(co))
			{
				var a = co.position;
				a.z = transformDict[co];
				co.position = a;
			}
			else
			{
				Debug.LogError("Failed to find needed transform! Object name: " + co.gameObject.name, co);
			}
		}
	}

	public Queue<CarPartBase> GetWindowsForMakeDamage()
	{
		// Returns null when no window part has HP. Otherwise the queue is ordered from the highest
		// slot id to the lowest.
		var parts = spawnedParts.Where(p => p.Category == CarPartCategory.Window && p.HP != null);

		if (parts.Count() < 1)
		{
			return null;
		}

		parts = parts.OrderByDescending(c => c.OwnedPart.Slot_ID);
		return new Queue<CarPartBase>(parts);
	}
}
