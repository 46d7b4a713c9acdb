using System.Collections.Generic;
using UnityEngine;

// The bus models (their slots for car parts) by car id.
public class BusStorage : ScriptableObject
{
    [SerializeField]
    private List<BusModel> models;

    // null when there is no model for the car
    public BusModel GetModel(CarId carId)
    {
        if (models == null)
        {
            return null;
        }

        foreach (var model in models)
        {
            if (model != null && model.Id == carId)
            {
                return model;
            }
        }
        return null;
    }
}
