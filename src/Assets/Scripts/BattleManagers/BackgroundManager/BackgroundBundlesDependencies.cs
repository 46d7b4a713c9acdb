/*
 * Serializable pairing of an asset bundle key with the set ids that need it; NeedForSet tells
 * whether a set id is in that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BackgroundBundlesDependencies
{
    public BackgroundBundlesDependencies()
    {
    }

    [SerializeField] private string key;
    [SerializeField] private List<int> sets;

    public string Key
    {
        get { return key; }
    }

    public bool NeedForSet(int set)
    {
        return sets.Contains(set);
    }
}
