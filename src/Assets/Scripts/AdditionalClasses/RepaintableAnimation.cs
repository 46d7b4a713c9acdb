/*
 * Builds recolored copies of a sprite sequence and plays them as a frame animation on a
 * SpriteRenderer. Init, which Awake calls when a source is assigned, turns the serialized color
 * pairs into a lookup, destroys previously generated sprites and their textures, and repaints each
 * source sprite into a new texture. CommonUpdate runs from either Update or FixedUpdate, depending
 * on updateType. It accumulates time, advances frames, raises OnAnimationEvent on listed frames,
 * and either wraps or clamps at the end. Reset assumes Init has already filled sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class RepaintableAnimation : MonoBehaviour
{
	[Serializable]
	public class ColorPair
	{
		[SerializeField] Color32 colorFrom;
		[SerializeField] Color32 colorTo;
		
		public Color32 ColorFrom
		{ get { return colorFrom; } }
		
		public Color32 ColorTo
		{ get { return colorTo; } }
		
		/// <summary>
		/// When a source color appears more than once, the first pair in the list wins and later
		/// ones are ignored.
		/// </summary>
		public static Dictionary<Color32, Color32> ConvertToDictionary(List<ColorPair> list)
		{
			Dictionary<Color32, Color32> dict = new Dictionary<Color32, Color32>();
			foreach(ColorPair pair in list)
			if (!dict.ContainsKey(pair.ColorFrom))
			dict.Add(pair.ColorFrom, pair.ColorTo);
			return dict;
		}
	}
	
	public enum UpdateType
	{
		deltaTime = 0,
		fixedDeltaTime = 1,
	}
	
	[SerializeField] SpriteHolder original;
	
	[SerializeField] List<ColorPair> colors;
	[SerializeField] UpdateType updateType = UpdateType.fixedDeltaTime;
	[SerializeField] float frameSeconds = 1;
	[SerializeField] SpriteRenderer spriteRenderer;
	[SerializeField] bool loop;
	[SerializeField] List<int> onFrameEvents;
	
	// runtime vars
	bool playing;
	Sprite[] sprites;
	int frame; 
	float deltaTime = 0;
	
	public bool Playing
	{
		get{ return playing; }
		set{ playing = value; }
	}
	
	/// <summary>
	/// True only for non-looping playback once frame reaches the last index; with 4 sprites, frame
	/// 3 gives true.
	/// </summary>
	public bool Ended
	{ get{ return !loop && frame < sprites.Length-1 == false; } }
	
	
	static Color32 ReplaceColor(Color32 check, Dictionary<Color32, Color32> repaintColors)
	{
		foreach(var dp in repaintColors)
		{
			var fromColor = dp.Key;
			var toColor = dp.Value;
			
			// Compares RGB only and keeps the source alpha, so a pair recolors a pixel at any
			// transparency.
			if (check.r == fromColor.r && check.g == fromColor.g && check.b == fromColor.b)
			{
				return new Color32(toColor.r, toColor.g, toColor.b, check.a);
			}
		}
		return check;	
	}
	
	
	public static Sprite Repaint(Dictionary<Color32, Color32> repaintColors, Sprite originalSprite, Vector2 pivot)
	{

		// GetPixel throws UnityException when the texture is not CPU-readable, so this probe
		// returns null early and Init can store null entries.
		try
		{
			originalSprite.texture.GetPixel(0, 0);
		}
		catch (UnityException)
		{
			Debug.LogWarning("Repaintable animation: sprite is not readable");
			return null;
		}
		
		Rect rect = originalSprite.rect;
		
		int xx = Mathf.RoundToInt(rect.x);
		int yy = Mathf.RoundToInt(rect.y);
		int width = Mathf.RoundToInt(rect.width);
		int height = Mathf.RoundToInt(rect.height);
		
		var newTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		newTexture.filterMode = FilterMode.Point;
		
		// Only the sprite's rect is copied, so the new texture holds just this frame even when the
		// source is an atlas.
		var pixels = originalSprite.texture.GetPixels(xx, yy, width, height);
		for(int i=0, count = pixels.Length; i<count; i++)
		pixels[i] = ReplaceColor(pixels[i], repaintColors);
		
		newTexture.SetPixels(pixels);
		newTexture.Apply();
		
		Sprite s = Sprite.Create(newTexture, new Rect(0, 0, width, height), pivot, originalSprite.pixelsPerUnit);
		return s;
	}
	
	void Awake()
	{
		if (original != null){
			Init(original);
		}
	}
	
	public void Init(SpriteHolder spritesOriginal)
	{
		Playing = false;
		frame = 0;
		deltaTime = 0;
		spriteRenderer.sprite = null;
		
		var dict = ColorPair.ConvertToDictionary(colors);
		
		//destroy old sprites
		if (sprites != null)
		{
			foreach(var s in sprites)
			{
				Destroy(s.texture);
				Destroy(s);
			}
		}
		
		Game.Instance.UnloadUnusedAssetsInNextFrame();
		
		//create new
		sprites = new Sprite[spritesOriginal.Count];
		for(int i=0; i<spritesOriginal.Count; i++)
		{
			// The pivot is fixed at the center rather than taken from the source sprite.
			sprites[i] = Repaint(dict, spritesOriginal[i], new Vector2(0.5f, 0.5f));
		}
		
		if (sprites.Length > 0)
		spriteRenderer.sprite = sprites[0];  //first frame
	}
	
	public void Reset()
	{
		Playing = false;
		frame = 0;
		deltaTime = 0;
		
		if (sprites.Length > 0)
		spriteRenderer.sprite = sprites[0];
	}
	
	public void Restart()
	{
		Playing = true;
		frame = 0;
		deltaTime = 0;
	}
	
	void CommonUpdate(float time)
	{
		if (Playing == false || sprites == null || sprites.Length == 0) {
			return;
		}
			
		deltaTime += time;
		
		// A non-positive duration is replaced with 1 so the loop below can terminate.
		if (frameSeconds <= 0) {
			Debug.LogWarning("Incorrect frame seconds! " + frameSeconds, this);
			frameSeconds = 1;
		}
		
		// Several frames can advance in one call; with frameSeconds 0.1 and 0.25 accumulated,
		// frame advances twice and 0.05 carries over.
		while(deltaTime >= frameSeconds)
		{
			deltaTime -= frameSeconds;
			//switch to next frame 
			frame++;
			
			// Checked on the incremented value before wrapping or clamping, so with 4 sprites,
			// passing the last frame tests 4.
			if (onFrameEvents.Contains(frame))
			{
                OnAnimationEvent(this);
			}
			
			if (loop)
			{
				frame %= sprites.Length;	
			}
			else
			if (frame >= sprites.Length)
			{
				frame = sprites.Length-1;
			}
		}
		
		spriteRenderer.sprite = sprites[frame];
		
	}
	
	void FixedUpdate()
	{
		if (updateType == UpdateType.fixedDeltaTime)
			CommonUpdate(Time.fixedDeltaTime);
	}
	
	void Update()
	{
		if (updateType == UpdateType.deltaTime)
			CommonUpdate(Time.deltaTime);
	}

    public event Action<RepaintableAnimation> OnAnimationEvent = delegate { };
}
