/*
 * Finds the photo offset for a unit type in a list kept as an asset, and falls back to one shared
 * default offset when the type has no entry or the list is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where each unit's photo sits in its frame on the Zombiepedia's page.
/// </summary>
public class ZombiepediaFotoOffsets : ScriptableObject
{
	[Serializable]
	public class FotoOffset
	{
		[SerializeField]
		private CreatureTemplate.CreatureType unitType;
		[SerializeField]
		private Vector2 offset;

		public CreatureTemplate.CreatureType UnitType { get { return unitType; } }
		public Vector2 Offset { get { return offset; } }
	}

	[SerializeField]
	private List<FotoOffset> offsets = new List<FotoOffset>();

	[SerializeField]
	private Vector2 defaultOffset;

	public Vector2 GetOffset(CreatureTemplate.CreatureType unitType)
	{
		if (offsets != null)
		{
			// The first entry with the unit type wins, so a later duplicate of that type is never
			// read; null entries are skipped.
			foreach (var offset in offsets)
			{
				if (offset != null && offset.UnitType == unitType)
					return offset.Offset;
			}
		}

		return defaultOffset;
	}
}
