/*
 * Converts a car id name to CarId, logging a warning and returning CarId.None when unknown.
 */
using System;
using UnityEngine;

public static class CarUtils
{
    public static CarId GetCarIdFromString(string s)
    {
        try {
            return (CarId)Enum.Parse(typeof(CarId), s);
        }
        catch (ArgumentException) {
            Debug.LogWarning("Unknown car id: " + s);
            return CarId.None;
        }
    }
}
