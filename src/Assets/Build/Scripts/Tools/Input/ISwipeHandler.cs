/*
 * Reports flick gestures as two vectors and a flick end, and can be disabled.
 */
using System;
using UnityEngine;

public interface ISwipeHandler 
{
    event Action<Vector2,Vector2> OnFlick;
    event Action OnFlickEnded;
    bool IsEnabled { get; set; }
}
