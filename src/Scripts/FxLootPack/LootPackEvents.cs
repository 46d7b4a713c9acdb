/*
 * Relays three method calls as C# events. Each event has an empty default handler, so raising it
 * is safe without subscribers.
 */
using System;
using UnityEngine;

public class LootPackEvents : MonoBehaviour
{
    public event Action FadeBegan = () => { };
    public event Action ItemEffectAppearance = () => { } ;
    public event Action ItemAppearance = () => { } ;

    private void OnFadeIcon()
    {
        FadeBegan();
    }

    public void OnItemEffectAppearance()
    {
        ItemEffectAppearance();
    }

    public void OnItemAppearance()
    {
        ItemAppearance();
    }
}
