/*
 * Treats this object's children as mutually exclusive sections, with at most one active at a time.
 */
using UnityEngine;

public class SectionSelector : MonoBehaviour
{
    /// <summary>
    /// Gets the index of the active section, or -1 if none active.
    /// </summary>
    public int ActiveSectionIndex
    {
        get
        {
            // An object inactive in the hierarchy also reports -1; otherwise the lowest-index
            // active child wins.
            if (transform.gameObject.activeInHierarchy)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (transform.GetChild(i).gameObject.activeSelf)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        set
        {
            // Writes are ignored while the component is disabled, and for indices past the last
            // child; a negative index deactivates every section.
            if (!enabled)
            {
                return;
            }

            if (value >= transform.childCount)
            {
                return;
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i == value);
            }
        }
    }

    private void OnEnable()
    {
    }
}
