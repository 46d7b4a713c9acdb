/*
 * A screen character that plays the menu sound both when it starts appearing and when it starts
 * disappearing. While active, it begins disappearing on the first press of the primary mouse
 * button.
 */
using UnityEngine;
        
public class CharacterAppear : Character {

    protected override void OnBeginAppearing()
    {
        SoundManager.Instance.MenuShow();
    }

    protected override void OnBeginDisappearing()
    {
        SoundManager.Instance.MenuShow();
    }

    private void Update()
    {
        if (CurrentState == State.Active && Input.GetMouseButtonDown(0))
        {
            BeginDisappearing();
        }
    }
}
