// Stand-in for UnityEngine.UI.Image and RawImage (Unity UI): a sprite / texture with color and fill amount; sizes from the sprite.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        // A canvas unit is a sprite pixel when the sprite has 100 pixels a unit (the canvas default).
        private const float ReferencePixelsPerUnit = 100f;

        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                    return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        // 0..1, how much of the image a filled image shows.
        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_FillAmount)
                    return;
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_Sprite != null)
                    return m_Sprite.texture;
                // Gives null when nothing is set; Unity's Image gives the white texture then.
                return material != null ? material.mainTexture : null;
            }
        }

        // The sprite's size in canvas units.
        private Vector2 NativeSize
        {
            get
            {
                if (m_Sprite == null)
                    return Vector2.zero;
                float ppu = m_Sprite.pixelsPerUnit > 0f ? m_Sprite.pixelsPerUnit : ReferencePixelsPerUnit;
                return m_Sprite.rect.size * (ReferencePixelsPerUnit / ppu);
            }
        }

        public override void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = NativeSize;
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return NativeSize.x; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return NativeSize.y; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value)
                    return;
                m_Texture = value;
                SetMaterialDirty();
            }
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null)
                    return m_Texture;
                return material != null ? material.mainTexture : null;
            }
        }

        public override void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }
}
