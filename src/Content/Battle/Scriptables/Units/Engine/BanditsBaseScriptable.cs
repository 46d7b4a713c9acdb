/*
 * Asset that exposes a serialized sprite holder read-only.
 */
using UnityEngine;

public class BanditsBaseScriptable : ScriptableObject
{
	[SerializeField] private SpriteHolder sprites;
	public SpriteHolder Sprites { get { return this.sprites; } }
}
