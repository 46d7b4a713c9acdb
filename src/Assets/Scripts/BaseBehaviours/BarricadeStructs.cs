/*
 * Serializable, inspector-set local positions for the barricade's two background layers and its
 * foreground, which BarricadeBehaviour applies to each sprite and its mask.
 */
using System;
using UnityEngine;

[Serializable]
public class BarricadePositions
{
    [SerializeField]
    private Vector3 background2;
    [SerializeField]
    private Vector3 background1;
    [SerializeField]
    private Vector3 foreground;

    public Vector3 Background2
    {
        get
        {
            return background2;
        }
    }

    public Vector3 Background1
    {
        get
        {
            return background1;
        }
    }

    public Vector3 Foreground
    {
        get
        {
            return foreground;
        }
    }
}
