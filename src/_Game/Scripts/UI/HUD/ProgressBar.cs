/*
 * Drives a horizontal progress bar. The fill comes from stretching a mask rect's right anchor to
 * the progress value, and a separate mask object is switched off while progress is effectively
 * zero. Setters adjust the width (refreshing the glow), the label text, and a see-through look
 * with lower border and background alpha. Outside production builds, the speed button raises
 * CheatButtonClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    private Button speedButton;

    [SerializeField]
    private TextV2 progressText;

    [SerializeField]
    private RectTransform mask;

    [SerializeField]
    private RectTransform barMaskRect;

    [SerializeField]
    private GreenGlow glow;

    [SerializeField]
    private Image imageBorder;

    [SerializeField]
    private Image imageBackground;

    /// <summary>
    /// Range(0, 1) limits only the Inspector; the Progress setter does not clamp.
    /// </summary>
    [SerializeField]
    [Range(0, 1)]
    private float progress;

    public event Action CheatButtonClicked = () => { };

    private bool isTransparentBackground;

    public float Width
    {
        set
        {
            RectTransform rt = (RectTransform) transform;
            Vector2 size = rt.sizeDelta;
            size.x = value;
            rt.sizeDelta = size;
            // The glow is refreshed after the resize so it matches the new width.
            glow.RefreshWidth();
        }
    }

    public float Progress
    {
        get
        {
            return progress;
        }
        set
        {
            // Setting an unchanged value skips the layout work in UpdateBar.
            if (progress == value)
            {
                return;
            }

            progress = value;
            UpdateBar();
        }
    }

    public string Text
    {
        set
        {
            progressText.text = value;
        }
    }

    public bool IsTransparentBackground
    {
        get
        {
            return isTransparentBackground;
        }

        set
        {
            if (isTransparentBackground == value)
            {
                return;
            }

            isTransparentBackground = value;
            // Transparent mode drops the border to 0.6 alpha and the background to 0.1; turning it
            // off restores both to 1.
            imageBorder.SetAlpha(value ? 0.6f : 1f);
            imageBackground.SetAlpha(value ? 0.1f : 1f);
        }
    }

    private void Awake()
    {
        if (!Game.IsProduction)
        {
            speedButton.onClick.AddListener(OnCheatButtonClicked);
        }

        // This applies the serialized progress as soon as the object wakes, before any code sets
        // Progress.
        UpdateBar();
    }

    private void OnCheatButtonClicked()
    {
        CheatButtonClicked();
    }

    private void UpdateBar()
    {
        if (mask != null)
        {
            // we can't just make Image.raycastTarget = false, because we need to scroll local map
            mask.gameObject.SetActive(progress >= 0.0001);
        }
        if (barMaskRect != null)
        {
            var anchorMax = barMaskRect.anchorMax;
            // The fill's right edge sits at the progress fraction of the parent; for example, 0.4
            // ends it at 40 percent of the width.
            anchorMax.x = progress;
            barMaskRect.anchorMax = anchorMax;
        }
    }
}
