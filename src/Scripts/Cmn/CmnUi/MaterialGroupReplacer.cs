/*
 * Swaps the material of this object's Graphics and all their children, inactive ones included, to
 * one chosen material while enabled. The previous materials are kept in a dictionary and put back
 * on disable. A shared static list is reused as a buffer for the component lookup. Because of
 * ExecuteInEditMode, this also runs in the editor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MaterialGroupReplacer : MonoBehaviour
{
    [SerializeField]
    private Material materialToSet;

    private bool isEnabled;
    private Dictionary<Graphic, Material> savedMaterials = new Dictionary<Graphic, Material>();

    public Material Material
    {
        set
        {
            materialToSet = value;

            // While enabled, changing the material restores the saved materials first and then
            // reapplies, so the dictionary is rebuilt from the real originals and not from the old
            // replacement.
            if (isEnabled)
            {
                ActivateGrayscale(false);
                ActivateGrayscale(true);
            }
        }
    }

    private void OnEnable()
    {
        isEnabled = true;
        ActivateGrayscale(true);
    }

    private void OnDisable()
    {
        ActivateGrayscale(false);
        isEnabled = false;
    }

    private void ActivateGrayscale(bool value)
    {
        if (value)
        {
            ApplyGrayscaleMaterial();
        }
        else
        {
            RestoreMaterials();
        }
    }

    private void ApplyGrayscaleMaterial()
    {
        GetComponentsInChildren(true, tempList);

        foreach (var item in tempList)
        {
            // A graphic that uses its default material is saved as null rather than as that
            // material.
            Material material = item.material != item.defaultMaterial ? item.material : null;
            savedMaterials.Add(item, material);
            item.material = materialToSet;
        }

        tempList.Clear();
    }

    private void RestoreMaterials()
    {
        foreach (var kvp in savedMaterials)
        {
            var graphics = kvp.Key;

            // Graphics destroyed since they were saved are skipped.
            if (graphics == null)
            {
                continue;
            }

            graphics.material = kvp.Value;
        }

        savedMaterials.Clear();
    }

    /// <summary>
    /// This buffer is shared by every instance and cleared after each use.
    /// </summary>
    private static List<Graphic> tempList = new List<Graphic>();
}
