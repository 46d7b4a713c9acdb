/*
 * Holds the book's assets assigned in the inspector (left page sprites, flip and flip-out
 * animation prefabs, the page prefab and the scrapers holder) behind read-only properties, plus a
 * helper that creates the render textures each page sheet is drawn into.
 */
using UnityEngine;

public class ZombiepediaScriptable : CommonBundleScriptableMenu
{
    #region Inspector

    [SerializeField]
    private Sprite pageLeft;

    [SerializeField]
    private Sprite pageLeftShaded;

    [SerializeField]
    private ZombiepediaAnimation animationFlip;

    [SerializeField]
    private ZombiepediaAnimation animationFlipOut;

    [SerializeField]
    private ZombiepediaPage page;
    
    [SerializeField]
    private ZombiepediaScrapersHolder scrapersHolder;

    #endregion

    public Sprite Page_left
    {
        get { return pageLeft; }
    }

    public Sprite Page_left_shaded
    {
        get { return pageLeftShaded; }
    }

    public ZombiepediaAnimation AnimationFlip
    {
        get { return animationFlip; }
    }

    public ZombiepediaAnimation AnimationFlipOut
    {
        get { return animationFlipOut; }
    }

    public ZombiepediaPage Page
    {
        get { return page; }
    }

    public ZombiepediaScrapersHolder ScrapersHolder
    {
        get { return scrapersHolder; }
    }

    public static RenderTexture MakeTexture(string name, int width = 194, int height = 256)
    {
        // The depth argument of 24 requests a 24-bit depth buffer; the default 194x256 size
        // matches what the menu passes, and 194 is the width that FromPxToNorm treats as one
        // normalized unit.
        RenderTexture texture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        // Point filtering samples the texture without smoothing.
        texture.filterMode = FilterMode.Point;
        texture.anisoLevel = 1;
        texture.name = name;
        return texture;
    }
}
