// Stand-in for DG.Tweening (DOTween): DOScale tweens a transform's scale over engine time, then runs OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        OutBack,
        InOutBounce
    }

    public class Tween
    {
        internal Transform target;
        internal Vector3 from;
        internal Vector3 to;
        internal float duration;
        internal float elapsed;
        internal Action onComplete;
    }

    public sealed class Tweener : Tween
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // Returns the tween without storing the ease, whereas DOTween keeps it and shapes the
            // interpolation with it.
            return t;
        }

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Tweener t = new Tweener { target = target, from = target.localScale, to = endValue, duration = duration };
            TweenRunner.tweens.Add(t);
            return t;
        }
    }

    internal static class TweenRunner
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        // Linear in time; the ease is not applied.
        internal static void Step()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.target == null)
                {
                    tweens.Remove(t);
                    continue;
                }
                t.elapsed += Time.deltaTime;
                float k = t.duration > 0 ? Mathf.Clamp01(t.elapsed / t.duration) : 1f;
                t.target.localScale = Vector3.Lerp(t.from, t.to, k);
                if (k >= 1f)
                {
                    tweens.Remove(t);
                    try
                    {
                        t.onComplete?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.GetType().Name + ": " + e.Message);
                    }
                }
            }
        }
    }
}
