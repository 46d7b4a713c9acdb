/*
 * Stacks child objects along one axis from End back toward Start. Init derives a per-item step and
 * masks that split the step axes from the other axes. Push keeps an object's own position on the
 * other axes and sets the step axes to one step past the last child. When that runs below Start,
 * End and every child move forward by Capacity + 2 steps.
 */
using UnityEngine;

public class OffsetsStack : MonoBehaviour {
    private int Capacity { get; set; }

    private Vector3 Start { get; set; }

    private Vector3 End { get; set; }

    private Vector3 Step { get; set; }

    private Vector3 StepMask { get; set; }

    private Vector3 StepInverseMask { get; set; }

    private int ChildCount {
        get { return this.transform.childCount; }
    }

    public void Init(int capacity, Vector3 preferredStart, Vector3 preferredEnd) {
        this.Capacity = capacity;
        this.Start = preferredStart;
        this.End = preferredEnd;
        // Start (0,0,0), End (0,100,0) and capacity 4 give Step (0,25,0), mask (0,1,0) and inverse
        // mask (1,0,1).
        this.Step = (this.End - this.Start) / this.Capacity;
        Vector3 mask = this.Step;
        mask.x = mask.x == 0 ? 0 : 1;
        mask.y = mask.y == 0 ? 0 : 1;
        mask.z = mask.z == 0 ? 0 : 1;
        Vector3 inverseMask = mask - Vector3.one;
        inverseMask *= -1;
        this.StepMask = mask;
        this.StepInverseMask = inverseMask;
    }

    private bool IsStackOverflow(Vector3 offset) {
        return offset.x < this.Start.x || offset.y < this.Start.y || offset.z < this.Start.z;
    }

    private Vector3 CalculateCurrentOffset() {
        Vector3 offset = this.End;
        if (this.ChildCount > 0) {
            // The next slot is based on the last child's position, not on the child count.
            offset = this.transform.GetChild(this.ChildCount - 1).transform.localPosition;
        }

        offset -= this.Step;
        offset.Scale(this.StepMask);
        return offset;
    }

    public void Push(GameObject obj) {
        Vector3 preOffset = obj.transform.position;
        preOffset.Scale(this.StepInverseMask);
        Vector3 curOffset = this.CalculateCurrentOffset();
        obj.transform.SetParent(this.transform, false);
        obj.transform.localPosition = preOffset + curOffset;

        if (this.IsStackOverflow(curOffset)) {
            // With the example step of 25 and capacity 4, a push at y -25 shifts End and every
            // child up by 150, so the -25 child lands at 125.
            Vector3 extra = this.Step * (this.Capacity + 2);
            this.End += extra;
            for (int i = 0; i < this.ChildCount; i++) {
                Transform child = this.transform.GetChild(i);
                child.localPosition += extra;
            }
        }
    }
}
