/*
 * Shows a cell's stamina cost as a negative number, so Init(5) displays -5.
 */
using UnityEngine;

public class CellCostIcon : MonoBehaviour
    {
        [SerializeField]
        private TextV2 text;

        public CellCostIcon()
        {
        }

        public void Init(int staminaCost)
        {
            text.text = (-staminaCost).ToString();
        }
    }
