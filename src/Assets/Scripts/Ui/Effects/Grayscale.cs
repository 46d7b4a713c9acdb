/*
 * Grays out a UI Image while this component is enabled, and also in edit mode. It swaps the
 * image's material for a shared grayscale shader material and shows a tinted veil over it.
 * Disabling restores the image's default material and hides the veil.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Grayscale : MonoBehaviour
{
    /// <summary>
    /// A fixed gray-green tint at alpha 153 of 255, about 60% opacity.
    /// </summary>
    private static readonly Color VeilColor = new Color32(93, 107, 102, 153);

    /// <summary>
    /// Static, so every instance shares one material, created from the Resources shader on first
    /// activation.
    /// </summary>
    private static Material grayscaleMaterial;

    [SerializeField]
    private RawImage inactiveVeil;

    private Image sourceImg;

    private void Awake()
    {
        // The veil starts hidden; Awake runs before OnEnable, which then shows it.
        this.inactiveVeil.gameObject.SetActive(false);
        this.sourceImg = GetComponent<Image>();
    }

    private void OnEnable()
    {
        this.ActivateGrayscale(true);
    }

    private void OnDisable()
    {
        this.ActivateGrayscale(false);
    }

    private void ActivateGrayscale(bool activate)
    {
        if (activate && grayscaleMaterial == null)
        {
            grayscaleMaterial = new Material(Resources.Load("Shaders/Grayscale") as Shader);
        }

        if (activate)
        {
            this.inactiveVeil.color = VeilColor;
            this.inactiveVeil.gameObject.SetActive(true);
            this.sourceImg.material = grayscaleMaterial;
        }
        else
        {
            if (this.inactiveVeil != null)
            {
                this.inactiveVeil.gameObject.SetActive(false);
            }
            if (this.sourceImg != null)
            {
                this.sourceImg.material = null;
            }
        }
    }
}
