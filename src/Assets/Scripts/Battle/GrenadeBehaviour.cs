/*
 * Waits, polling each physics step, until IsClipEnded reports true. It then spawns a grenade
 * explosion area effect offset by (148, 0, -85) from its position, plays the blast sound and
 * destroys its own object.
 */
using System.Collections;
using UnityEngine;

public class GrenadeBehaviour : BaseBattleFx
{
    protected override void Start()
    {
        base.Start();
        StartCoroutine(Animate());
    }

    private IEnumerator Animate()
    {
        while (!IsClipEnded())
        {
            yield return new WaitForFixedUpdate();
        }

        var offset = new Vector3(148, 0, -85);
        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.GrenaderGrenadeExplosion, transform.position + offset);
        SoundManager.Instance.PlayGrenadeBlast();

        Destroy(gameObject);
    }
}
