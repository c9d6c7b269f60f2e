// Stand-in for DOTween (DG.Tweening): tweens that move their value over the frames of their duration, then call their
// OnComplete callback; only the CanvasGroup fade that the project uses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        private static readonly List<Tween> s_Running = new List<Tween>();
        internal TweenCallback m_OnComplete;
        private readonly float m_Duration;
        private float m_Elapsed;

        static Tween()
        {
            Engine.BeforeUpdate += () =>
            {
                foreach (Tween t in s_Running.ToArray())
                {
                    t.Advance(Time.deltaTime);
                }
            };
        }

        protected Tween(float duration)
        {
            m_Duration = duration;
            s_Running.Add(this);
        }

        protected abstract bool Apply(float ratio);

        private void Advance(float dt)
        {
            m_Elapsed += dt;
            float ratio = m_Duration <= 0f ? 1f : Mathf.Clamp01(m_Elapsed / m_Duration);
            if (!Apply(ratio))
            {
                s_Running.Remove(this);
                return;
            }
            if (ratio >= 1f)
            {
                s_Running.Remove(this);
                m_OnComplete?.Invoke();
            }
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener(float duration) : base(duration)
        {
        }
    }

    internal sealed class FloatTweener : Tweener
    {
        private readonly UnityEngine.Object m_Target;
        private readonly float m_From;
        private readonly float m_To;
        private readonly Action<float> m_Setter;

        internal FloatTweener(UnityEngine.Object target, float from, float to, Action<float> setter, float duration) : base(duration)
        {
            m_Target = target;
            m_From = from;
            m_To = to;
            m_Setter = setter;
        }

        // Comme DOTween, un tween dont la cible est détruite s'arrête.
        protected override bool Apply(float ratio)
        {
            if (m_Target == null)
            {
                return false;
            }
            // This stub interpolates linearly, while DOTween applies its default ease (OutQuad
            // unless changed), so the intermediate alpha values differ even though the start and
            // end values match.
            m_Setter(Mathf.Lerp(m_From, m_To, ratio));
            return true;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new FloatTweener(target, target.alpha, endValue, v => target.alpha = v, duration);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnComplete = action;
            return t;
        }
    }
}
