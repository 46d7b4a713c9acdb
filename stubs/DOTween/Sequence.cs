// Stand-in for DG.Tweening.Sequence (DOTween): tweens and callbacks placed on a timeline and played as one tween.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float at;              // where it sits on the timeline
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Item> items = new List<Item>();   // ordered by position
        private float appendEnd;        // end of what was appended (intervals included)
        private float seqPosition;      // where the children stand

        internal Sequence() { }

        internal override float LoopDuration
        {
            get
            {
                float d = appendEnd;
                foreach (Item item in items)
                {
                    float end = item.tween != null ? item.at + item.tween.delay + item.tween.TotalDuration : item.at;
                    if (end > d) d = end;
                }
                return d;
            }
        }

        internal override bool HasDestroyedTarget()
        {
            // A child already played through this pass no longer touches its target (the flying rewards destroy theirs on arrival).
            foreach (Item item in items)
                if (item.tween != null && item.at + item.tween.delay + item.tween.TotalDuration > seqPosition && item.tween.HasDestroyedTarget()) return true;
            return false;
        }

        internal void AddTween(float at, Tween t)
        {
            // Unlike DOTween, a tween can still be added after the sequence has started, and a
            // killed or already nested tween is skipped here without DOTween's warning.
            if (t == null || t.killed || t.parent != null || t == this) return;
            TweenManager.Remove(t);
            t.parent = this;
            if (t.loops < 0) t.loops = 1;
            t.isPlaying = true;
            Place(new Item { at = at < 0f ? 0f : at, tween = t });
        }

        internal void AddCallback(float at, TweenCallback callback)
        {
            Place(new Item { at = at < 0f ? 0f : at, callback = callback });
        }

        internal void AddInterval(float interval)
        {
            appendEnd = LoopDuration + interval;
        }

        internal float AppendPosition { get { return LoopDuration; } }

        private void Place(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].at > item.at) i--;
            items.Insert(i, item);
        }

        internal override void ApplyLoop(int loopIndex, float pos)
        {
            float dur = LoopDuration;
            float p = loopType == LoopType.Yoyo && (loopIndex & 1) == 1 ? dur - pos : pos;
            MoveChildren(p);
        }

        // Puts every child where the timeline position p says: in order going forward, backwards in reverse order.
        private void MoveChildren(float p)
        {
            float prev = seqPosition;
            seqPosition = p;
            if (p >= prev)
            {
                for (int i = 0; i < items.Count && !killed; i++)
                {
                    Item item = items[i];
                    if (item.callback != null)
                    {
                        if (!item.fired && p >= item.at)
                        {
                            item.fired = true;
                            Fire(item.callback);
                        }
                        continue;
                    }
                    if (item.tween == null || item.tween.killed) continue;
                    float start = item.at + item.tween.delay;
                    if (p < start) continue;
                    float total = item.tween.TotalDuration;
                    float local = p - start;
                    if (local > total) local = total;
                    if (item.tween.isComplete && local >= total) continue;
                    item.tween.GotoElapsed(local);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && !killed; i--)
                {
                    Item item = items[i];
                    if (item.callback != null)
                    {
                        if (p < item.at || p <= 0f) item.fired = false;
                        continue;
                    }
                    if (item.tween == null || item.tween.killed || !item.tween.startedUp) continue;
                    float start = item.at + item.tween.delay;
                    float total = item.tween.TotalDuration;
                    float local = p - start;
                    if (local < 0f) local = 0f;
                    if (local > total) local = total;
                    if (local == item.tween.elapsed) continue;
                    item.tween.GotoElapsed(local);
                }
            }
        }

        internal override void OnKilled()
        {
            foreach (Item item in items)
                if (item.tween != null) item.tween.KillInternal();
        }
    }
}
