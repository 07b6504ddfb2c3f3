/*
 * Fades a trail by rebuilding its colour gradient every frame, applying a single alpha from
 * FadeCurve along the whole trail.
 */
using UnityEngine;

namespace Sellelia
{
    [RequireComponent(typeof(TrailRenderer))]
    public class TrailFade : MonoBehaviour
    {
        public AnimationCurve FadeCurve;
        private TrailRenderer _trailRenderer;
        /// <summary>
        /// Seconds since the first Update; it is never reset, so the curve is read once along its
        /// time axis.
        /// </summary>
        private float _timePassed = 0;

        public void Awake()
        {
            _trailRenderer = GetComponent<TrailRenderer>();
        }

        public void Update()
        {
            _timePassed += Time.deltaTime;
            float currentAlpha = FadeCurve.Evaluate(_timePassed);
            Gradient gradient = new Gradient();
            // Both colour keys are white, so any colours set on the trail are replaced; only the
            // alpha changes over time.
            gradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) },
                new GradientAlphaKey[] { new GradientAlphaKey(currentAlpha, 0.0f), new GradientAlphaKey(currentAlpha, 1.0f) }
            );
            _trailRenderer.colorGradient = gradient;
        }
    }
}
