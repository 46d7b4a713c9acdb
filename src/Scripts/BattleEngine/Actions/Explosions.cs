/*
 * Holds inspector references to the three explosion prefabs and spawns two death effects. Each
 * spawn first shifts the point vertically, down 30 for blood and up 25 for alien death.
 * SpawnExplosion then instantiates the prefab, adds the depth-dependent sprite offset and nudges z
 * by 0.01.
 */
using UnityEngine;

public class Explosions : MonoBehaviour
{
  [SerializeField] private BarrelExplosion barrelExplosion;  

  [SerializeField] private DamageExplosion damageExplosion;

  [SerializeField] private HealExplosion healExplosion;

  public const int DefaultExplosionZ = 200;

  public BarrelExplosion BarrelExplosion 
  {
    get
    {
      return barrelExplosion;
    }
  }

  public DamageExplosion DamageExplosion
  {
    get
    {
      return damageExplosion;
    }
  }

  public HealExplosion HealExplosion
  {
    get
    {
      return healExplosion;
    }
  }

  public void SpawnBloodExplosion(Vector3 position)
  {
    position += new Vector3(0, -30, 0);
    SpawnExplosion(position, GameController.Instance.BattleEffects.FxBloodExplosion);
  }

  public void SpawnAlienDeathExplosion(Vector3 position)
  {
    position += new Vector3(0, 25, 0);
    SpawnExplosion(position, GameController.Instance.BattleEffects.FxAlienDeathExplosion);
  }

  private void SpawnExplosion(Vector3 position, FadingBattleFx prefab)
  {
    var fx = Instantiate(prefab);
    // The Y correction is looked up for the shifted point's z, so it varies with depth.
    var y = position.y + ApplySpriteOffsetY.Get(position.z);
    fx.transform.position = new Vector3(position.x, y, position.z + 0.01f);
  }
}
