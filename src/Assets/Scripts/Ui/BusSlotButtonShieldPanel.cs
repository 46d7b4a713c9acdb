/*
 * Writes the given shield value, as given, into its label.
 */
using UnityEngine;

public class BusSlotButtonShieldPanel : MonoBehaviour
{
    [SerializeField] private TextV2 label;

    public void UpdateValue(string shieldValue)
    {
        label.text = shieldValue;
    }
}
