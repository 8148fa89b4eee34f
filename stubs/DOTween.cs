// Stand-in for DOTween (DG.Tweening): DOFade on a Material, run in the world's frames, and SetEase.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only InExpo exists here; DOTween's Ease offers many curves.
    /// </summary>
    public enum Ease { InExpo }

    public class Tween
    {
        internal Ease? ease;
    }

    public static class ShortcutExtensions
    {
        public static Tween DOFade(this Material material, float endValue, float duration)
        {
            var tween = new Tween();
            float start = 0, time = -1;
            World.Current.late.Add(() => {
                if (time < 0) {
                    start = material.alpha;
                    time = 0;
                }
                time += Time.deltaTime;
                float k = Math.Min(time / duration, 1);
                material.alpha = start + (endValue - start) * (tween.ease == Ease.InExpo && k < 1 ? MathF.Pow(2, 10 * (k - 1)) : k);
                return k < 1;
            });
            return tween;
        }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }
    }
}
