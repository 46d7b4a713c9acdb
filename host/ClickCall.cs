// Scene and prefab data: a click event call that the designers set on a button in the editor (Unity's persistent call).
// A ClickCall rides on a prefab's script (Engine.AuthorCompanions): when the object wakes, the button that the script's
// field holds calls the script's method on a click, the copy's own on an Instantiate'd copy.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class ClickCall : MonoBehaviour
{
    // By script type: its button's field and the method the click calls.
    public static readonly Dictionary<Type, string[]> Calls = new Dictionary<Type, string[]>();

    private void Awake()
    {
        const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (Component script in GetComponents<Component>())
        {
            string[] call;
            if (script == null || !Calls.TryGetValue(script.GetType(), out call)) continue;
            Button button = (Button)script.GetType().GetField(call[0], any).GetValue(script);
            MethodInfo method = script.GetType().GetMethod(call[1], any, null, Type.EmptyTypes, null);
            button.onClick.AddListener(() => method.Invoke(script, null));
        }
    }
}
