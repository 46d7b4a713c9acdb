/*
 * Shows the buff count as text; for example, 3 and 5 display as "3/5".
 */
using UnityEngine;

public class BuffBar : MonoBehaviour
{
    [SerializeField]
    private TextV2 buffCount;

    public void UpdateBuffCount(int currentCount, int maxCount)
    {
        buffCount.text = string.Format("{0}/{1}", currentCount, maxCount);
    }
}
