/*
 * Turns a whole percent into a fraction and multiplies costs by it, rounding to an integer.
 */
using System;
using UnityEngine;

public class DiscountInfo
{
    #region fields

	private float multiplier;

    #endregion


    public DiscountInfo(int percent)
    {
		this.Percent = percent;

		// Example: 25 becomes 0.25. Percents below 0 or above 100 give a fraction outside 0 to 1
		// and throw.
		float m = percent * 0.01f;
        if (m < 0 || m > 1)
            throw new Exception("Invalid multiplier detected for discount info: " + m);
        this.multiplier = m;
    }

	#region properties

    public int Percent { get; private set; }

    #endregion

    public int Apply(int cost)
    {
        if(cost < 0)
            throw new Exception("Invalid cost detected while applying discount: " + cost);

		// Example: a cost of 90 with 25 gives 22.5, which Mathf.RoundToInt rounds to the even 22.
		// Negative costs throw above.
		return Mathf.RoundToInt(cost * this.multiplier);
    }

	public override string ToString()
	{
		return string.Format("-{0}%", this.Percent);
	}
}
