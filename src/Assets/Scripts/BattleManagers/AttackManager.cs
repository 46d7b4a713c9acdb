/*
 * Routes an attack to its target through one static AttackOptions instance. Each call clears it,
 * lets the caller fill it through setOptions, hands it to target.Attacked and returns that result.
 */
using System;

public class AttackManager
{
    public AttackManager()
    {
    }

    private static AttackOptions options = new AttackOptions();

    /// <returns> isDeath </returns>
    public static bool DoAttack(ICommonBehaviour dealer, ICommonBehaviour target, int damage, DamageType dmgType, int dmgDirX, Action<AttackOptions> setOptions = null)
    {
        // The same instance is reused by every call, so it is emptied before the caller's options
        // are applied.
        options.Clear();
        if (setOptions != null)
        {
            setOptions(options);
        }
        
        if (target == null)
        {
            throw new Exception("AttackManager can't attack target who == null");
        }

        var isDeath = target.Attacked(dealer, damage, dmgType, dmgDirX, options);
        return isDeath;
    }
}
