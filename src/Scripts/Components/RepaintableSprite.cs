/*
 * Recolours a readable sprite by replacing two exact colours with two others and shows the copy on
 * the attached SpriteRenderer. Each Repaint rebuilds from originalSprite, so repaints never
 * compound, and destroys the previous clone first, as OnDestroy also does.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SpriteRenderer))]
public class RepaintableSprite : MonoBehaviour {
    [SerializeField] Sprite originalSprite;
    SpriteRenderer spriteRenderer;
    Sprite cloneSprite;

    public Sprite OriginalSprite {
        get { return originalSprite; }
    }

    public SpriteRenderer Renderer {
        get { return spriteRenderer; }
    }

    void Awake() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // A renderer with no sprite is accepted; any sprite other than originalSprite throws.
        if (spriteRenderer.sprite != null && spriteRenderer.sprite != originalSprite) {
            throw new UnityException(
                string.Format(
                    "Sprites do not match set={0} original={1}",
                    spriteRenderer.sprite, originalSprite));
        }

        if (originalSprite == null) {
            throw new UnityException("originalSprite has not been set");
        }

        spriteRenderer.sprite = originalSprite;
    }

    void OnDestroy() {
        DestroyCloneSprite();
    }

    void DestroyCloneSprite() {
        if (cloneSprite != null) {
            Destroy(cloneSprite.texture);
            Destroy(cloneSprite);
            cloneSprite = null;
        }
    }

    public void Repaint(Color32 color1In, Color32 color2In, Color32 color1Out, Color32 color2Out) {
        try {
            // Reading one pixel tests readability: a texture without CPU-side data throws here,
            // and the renderer keeps its current sprite.
            originalSprite.texture.GetPixel(0, 0);
        } catch (UnityException) {
            Debug.LogWarning("Sprite is not readable", this);
            return;
        }

        DestroyCloneSprite();
        Rect rect = originalSprite.rect;
        int x = Mathf.RoundToInt(rect.x);
        int y = Mathf.RoundToInt(rect.y);
        int width = Mathf.RoundToInt(rect.width);
        int height = Mathf.RoundToInt(rect.height);

        Texture2D clonedTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        clonedTexture.filterMode = FilterMode.Point;

        // Only the sprite's own rect is read, so a sprite packed into a larger atlas gives a
        // texture of just its own size.
        Color[] colors = originalSprite.texture.GetPixels(x, y, width, height);
        for (int i = 0, length = colors.Length; i < length; i++) {
            Color color = colors[i];
            // color1In is tested first, so a pixel matching both inputs gets color1Out.
            if (color == color1In) {
                colors[i] = color1Out;
            } else if (color == color2In) {
                colors[i] = color2Out;
            }
        }

        clonedTexture.SetPixels(colors);
        clonedTexture.Apply();

        // Sprite.Create takes the pivot as a fraction of the rect, e.g. pivot (8,0) on a 16x16
        // rect becomes (0.5,0).
        Sprite newSprite = Sprite.Create(clonedTexture, new Rect(0, 0, width, height), new Vector2(originalSprite.pivot.x / rect.width, originalSprite.pivot.y / rect.height), originalSprite.pixelsPerUnit);
        cloneSprite = newSprite;
        spriteRenderer.sprite = newSprite;
    }
}
