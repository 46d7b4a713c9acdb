/*
 * Tracks the rounds left in a magazine. Spending more than remains is ignored rather than going
 * negative, Reload refills to the configured size, and LoadConfigAmmoOnReload changes only that
 * size, leaving the current count alone until the next reload.
 */
using System;
using Random = UnityEngine.Random;

public class AmmoCage
{
    private int ammoOnReload;
    private int current;

    public AmmoCage(int ammoOnReload)
    {
        current = this.ammoOnReload = ammoOnReload;
    }

    public AmmoCage Clone()
    {
        // The clone starts full with the reload size, not with this instance's current count.
        var ammo = new AmmoCage(ammoOnReload);
        return ammo;
    }

    public bool CanSpendAmmo(int spendCount)
    {
        if (current >= spendCount)
        {
            return true;
        }

        return false;
    }

    public void SpendAmmo(int spendCount)
    {
        if (current >= spendCount)
        {
            current -= spendCount;
        }
    }

    public void Reload()
    {
        current = ammoOnReload;
    }

    public int GetOnReload()
    {
        return ammoOnReload;
    }

    public void LoadConfigAmmoOnReload(int onReload)
    {
        ammoOnReload = onReload;
    }
}
