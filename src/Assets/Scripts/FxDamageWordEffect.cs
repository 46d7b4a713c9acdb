/*
 * Pools sprite renderers that show random word sprites rising and fading. Init must run first,
 * storing the prefab and copying the holder's sprites. Spawn takes a pooled or new renderer and
 * places it at a random offset under this transform. It pushes the renderer back onto the stack
 * when the tween completes.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class FxDamageWordEffect : MonoBehaviour
{
    List<Sprite> spriteIds;
    GameObject prefab;

    Stack<SpriteRenderer> sprites = new Stack<SpriteRenderer>();

    public void Init(SpriteHolder holder, GameObject prefab)
    {
        this.prefab = prefab;
        if (prefab.GetComponent<SpriteRenderer>() == null)
        {
            Debug.LogWarning("Trying to init fx damage word effect, but prefab haven`t sprite renderer");
            // The renderer is added so later Instantiate calls find a SpriteRenderer on the
            // prefab.
            prefab.AddComponent<SpriteRenderer>();
        }

        spriteIds = new List<Sprite>();
        for (int i = 0; i < holder.Count; i++)
        {
            spriteIds.Add(holder[i]);
        }
    }

    SpriteRenderer GetFreeSpriteRenderer()
    {
        SpriteRenderer s;

        if (sprites.Count > 0)
        {
            s = sprites.Pop();
            s.gameObject.SetActive(true);
        }
        else
        {
            s = Instantiate(prefab.GetComponent<SpriteRenderer>());
        }

        return s;
    }

    void ReturnSprite(SpriteRenderer s)
    {
        s.gameObject.SetActive(false);
        sprites.Push(s);
    }

    public void Spawn()
    {
        SpriteRenderer s = GetFreeSpriteRenderer();
        s.sprite = spriteIds[Random.Range(0, spriteIds.Count)];
        s.transform.SetParent(transform, false);
        Vector3 localPos = Vector3.zero;
        // Int ranges exclude the top, giving x from -10 to 9 and y from 0 to 19.
        localPos.x += Random.Range(-10, 10);
        localPos.y += Random.Range(0, 20);
        s.transform.localPosition = localPos;
        // The colour is reset because a reused renderer ends its previous tween at alpha 0.
        s.color = Color.white;

        FxDamageText.GetHideTween(s.transform, () => s.color, c => s.color = c).OnComplete(() => ReturnSprite(s));
    }
}
