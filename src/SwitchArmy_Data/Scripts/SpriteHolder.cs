/*
 * Asset holding a serialised list of sprites, offering index access, exact ordinal name lookup and
 * a random pick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriteHolder : ScriptableObject
{
    [SerializeField]
    private List<Sprite> sprites;

    public int Count
    {
        get { return sprites.Count; }
    }

    public Sprite this[int index]
    {
        // An index past the end gives null, while a negative index still makes the list throw.
        get { return index < this.sprites.Count ? this.sprites[index] : null; }
    }

    public bool TryGetSprite(string spriteName, out Sprite sprite)
    {
        sprite = this.sprites.Find(s => s.name.Equals(spriteName, StringComparison.Ordinal));
        return sprite != null;
    }

    /// <summary>
    /// Logs an error and returns null when no name matches. The lookup is case-sensitive.
    /// </summary>
    public Sprite GetSprite(string spriteName)
    {
        var sprite = this.sprites.Find(s => s.name.Equals(spriteName, StringComparison.Ordinal));
        if (sprite == null)
        {
            Debug.LogError("Sprite not found: " + spriteName, this);
        }
        return sprite;
    }

    public Sprite GetRandomSprite()
    {
        // The int overload of Range excludes its max, so the index runs from 0 to Count-1. With an
        // empty list the index is 0 and the access throws.
        var spriteIndex = UnityEngine.Random.Range(0, this.Count);
        return this.sprites[spriteIndex];
    }
}
