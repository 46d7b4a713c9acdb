// Stand-in for DOTween's rotation tweens (DORotate/DOLocalRotate): Euler angles eased per RotateMode.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class RotationTweener : Tweener
    {
        private readonly Transform transform;
        private readonly bool local;
        private readonly Vector3 endValue;
        private readonly RotateMode mode;
        private Quaternion startRotation;
        private Vector3 startEuler;
        private Vector3 endEuler;

        internal RotationTweener(Transform transform, bool local, Vector3 endValue, float duration, RotateMode mode)
            : base(duration)
        {
            this.transform = transform;
            this.local = local;
            this.endValue = endValue;
            this.mode = mode;
            target = transform;
        }

        private Quaternion Current
        {
            get { return local ? transform.localRotation : transform.rotation; }
            set
            {
                if (local) transform.localRotation = value;
                else transform.rotation = value;
            }
        }

        internal override void Startup()
        {
            startRotation = Current;
            startEuler = startRotation.eulerAngles;
            endEuler = endValue;
            if (mode == RotateMode.Fast)
            {
                // the short way round on every axis
                endEuler = new Vector3(
                    startEuler.x + ShortDelta(startEuler.x, endValue.x),
                    startEuler.y + ShortDelta(startEuler.y, endValue.y),
                    startEuler.z + ShortDelta(startEuler.z, endValue.z));
            }
        }

        private static float ShortDelta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }

        internal override void ApplyEased(float eased)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                Vector3 add = new Vector3(endValue.x * eased, endValue.y * eased, endValue.z * eased);
                Current = startRotation * Quaternion.Euler(add);
                return;
            }
            Current = Quaternion.Euler(Lerps.Vector3(startEuler, endEuler, eased));
        }

        internal override bool SetStartValue(object value)
        {
            return false;
        }
    }
}
