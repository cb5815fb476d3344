// Stands in for the DOTween plug-in (DG.Tweening): move/scale tweens and sequences played over the frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { OutQuad, OutBack }

    public class Tween
    {
        Transform target;
        Func<Vector3> get;
        Action<Vector3> set;
        Vector3 from, to;
        float duration, elapsed;
        bool started;
        Ease ease = Ease.OutQuad;
        internal TweenCallback callback;
        internal bool killed;

        internal Tween() { }
        internal Tween(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 to, float duration)
        {
            this.target = target; this.get = get; this.set = set; this.to = to; this.duration = duration;
        }

        public Tween SetEase(Ease ease) { this.ease = ease; return this; }

        // Advances by dt; true when finished (or killed because its target was destroyed).
        internal virtual bool Step(float dt)
        {
            if (callback != null) { callback(); return true; }
            if (target == null) { killed = true; return true; }
            if (!started) { started = true; from = get(); }
            elapsed += dt;
            float t = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
            set(from + (to - from) * Evaluate(t));
            return t >= 1f;
        }

        float Evaluate(float t)
        {
            if (ease == Ease.OutBack)
            {
                const float s = 1.70158f;
                t -= 1f;
                return t * t * ((s + 1f) * t + s) + 1f;
            }
            return 1f - (1f - t) * (1f - t);
        }
    }

    public class Sequence : Tween
    {
        readonly List<Tween> parts = new List<Tween>();
        int index;

        public Sequence Append(Tween tween) { DOTween.playing.Remove(tween); parts.Add(tween); return this; }
        public Sequence AppendCallback(TweenCallback callback) { parts.Add(new Tween { callback = callback }); return this; }

        internal override bool Step(float dt)
        {
            while (index < parts.Count)
            {
                Tween part = parts[index];
                if (!part.Step(dt)) return false;
                if (part.killed) { killed = true; return true; }
                index++;
                // Time left over when a part finishes is dropped, so the next part starts from its
                // start value in the same frame. DOTween places a sequence's parts on one
                // timeline, where that leftover time carries into the following part.
                dt = 0f;
            }
            return true;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> playing = new List<Tween>();

        public static Sequence Sequence() => Play(new Sequence());

        internal static T Play<T>(T tween) where T : Tween
        {
            EngineHost.AfterUpdate -= Update;
            EngineHost.AfterUpdate += Update;
            playing.Add(tween);
            return tween;
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            Tween[] now = playing.ToArray();
            foreach (Tween tween in now)
                if (tween.Step(dt)) playing.Remove(tween);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform t, Vector3 endValue, float duration) =>
            DOTween.Play(new Tween(t, () => t.position, v => t.position = v, endValue, duration));

        public static Tween DOScale(this Transform t, Vector3 endValue, float duration) =>
            DOTween.Play(new Tween(t, () => t.localScale, v => t.localScale = v, endValue, duration));
    }
}
