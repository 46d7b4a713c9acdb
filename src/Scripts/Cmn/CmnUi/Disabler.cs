using UnityEngine;
using UnityEngine.UI;

// Shows UI elements as unavailable: grays them out (a MaterialGroupReplacer with the grayscale material on
// all their graphics) and/or makes them not interactable.
public static class Disabler
{
    // Grays the element and everything under it out, or gives back its own materials.
    public static void SetUIElementGrayscale(Transform element, bool isGrayscale, Material grayscaleMaterial = null)
    {
        var replacer = element.GetComponent<MaterialGroupReplacer>();
        if (replacer == null)
        {
            if (!isGrayscale)
            {
                return;
            }
            replacer = element.gameObject.AddComponent<MaterialGroupReplacer>();
        }

        if (isGrayscale && grayscaleMaterial != null)
        {
            replacer.Material = grayscaleMaterial;
        }
        replacer.enabled = isGrayscale;
    }

    // Makes the element (not) interactable; when it is disabled with a grayscale material it is also grayed out,
    // and enabling it takes the gray away.
    public static void SetUIElementInteractableOrGrayscale(Selectable element, bool interactable, Material grayscaleMaterial)
    {
        element.interactable = interactable;

        if (interactable)
        {
            SetUIElementGrayscale(element.transform, false);
        }
        else if (grayscaleMaterial != null)
        {
            SetUIElementGrayscale(element.transform, true, grayscaleMaterial);
        }
    }
}
