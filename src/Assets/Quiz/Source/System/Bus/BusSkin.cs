using System.Collections.Generic;
using UnityEngine;

namespace SkinSystem
{
    // The painted body of the bus (spawned from the "busskin" bundle for the current paint): its layers back
    // to front where the car parts go, its front sprite, its door, and the motion of its layers over the wheels.
    public class BusSkin : MonoBehaviour
    {
        [SerializeField]
        private CarLayer layerBack;

        [SerializeField]
        private CarLayer layerMiddle;

        [SerializeField]
        private CarLayer layerFront;

        [SerializeField]
        private Transform layersHolder;

        [SerializeField]
        private SpriteRenderer skinFront;

        [SerializeField]
        private RepaintableAnimation doorAnimation;

        private BusPresenter presenter;

        public CarLayer LayerBack { get { return layerBack; } }
        public CarLayer LayerFront { get { return layerFront; } }
        public SpriteRenderer SkinFront { get { return skinFront; } }
        public RepaintableAnimation DoorAnimation { get { return doorAnimation; } }
        public CarLayersEffects LayerEffects { get; private set; }

        public void Init(BusPresenter presenter)
        {
            this.presenter = presenter;
        }

        // Puts a spawned part into its layer of the body.
        public void SetParentForPart(OwnedPart part, CarPartBase carPart, List<CarPartBase> spawnedParts, bool worldPositionStays)
        {
            carPart.Init(part);
            carPart.transform.SetParent(GetLayer(carPart.Layer).transform, worldPositionStays);
            spawnedParts.Add(carPart);
        }

        // Starts the layers' motion anew from where they are now (after parts were added or moved).
        public void CreateLayerEffects()
        {
            if (LayerEffects != null)
            {
                LayerEffects.Kill();
            }

            Transform wheels = presenter != null && presenter.Wheels != null ? presenter.Wheels.transform : null;
            LayerEffects = new CarLayersEffects(wheels, layerBack.transform, layerMiddle.transform, layerFront.transform, layersHolder);
        }

        private CarLayer GetLayer(CarLayer.LayerType type)
        {
            switch (type)
            {
                case CarLayer.LayerType.Back:
                    return layerBack;
                case CarLayer.LayerType.Middle:
                    return layerMiddle;
                default:
                    return layerFront;
            }
        }

        private void OnDestroy()
        {
            if (LayerEffects != null)
            {
                LayerEffects.Kill();
            }
        }
    }
}
