// Stand-in for DOTween: the RectTransform anchored-position tween, moved each frame by a hidden
// runner, with its completion callback.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tweener
    {
        internal RectTransform target;
        internal Vector3 from;
        internal Vector3 to;
        internal float duration;
        internal float elapsed;
        internal TweenCallback onComplete;

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored here; DOTween itself rounds the position to whole
        /// values when it is true.
        /// </summary>
        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var tween = new Tweener { target = target, from = target.anchoredPosition3D, to = endValue, duration = duration };
            TweenRunner.Get().tweens.Add(tween);
            return tween;
        }
    }

    internal class TweenRunner : MonoBehaviour
    {
        private static TweenRunner instance;
        internal readonly List<Tweener> tweens = new List<Tweener>();

        internal static TweenRunner Get()
        {
            if (instance == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TweenRunner>();
            }
            return instance;
        }

        private void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                tween.elapsed += Time.deltaTime;
                float t = tween.duration <= 0 ? 1 : Mathf.Clamp01(tween.elapsed / tween.duration);
                if (tween.target != null)
                {
                    // Moves linearly; DOTween's default ease is OutQuad.
                    tween.target.anchoredPosition3D = Vector3.Lerp(tween.from, tween.to, t);
                }
                if (t >= 1)
                {
                    tweens.Remove(tween);
                    if (tween.onComplete != null)
                    {
                        tween.onComplete();
                    }
                }
            }
        }
    }
}
