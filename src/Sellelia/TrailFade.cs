/*
 * Fades a TrailRenderer over time by evaluating FadeCurve at the seconds since the component was
 * enabled and applying that value as a uniform alpha along the whole trail.
 */
using UnityEngine;

namespace Sellelia
{
    [RequireComponent(typeof(TrailRenderer))]
    public class TrailFade : MonoBehaviour
    {
        public AnimationCurve FadeCurve;
        private TrailRenderer _trailRenderer;
        private float _timePassed = 0;

        public void Awake()
        {
            _trailRenderer = GetComponent<TrailRenderer>();
        }

        public void OnEnable()
        {
            // Restarting at zero on each enable lets a reused object fade from the curve's start
            // again.
            _timePassed = 0;
        }
        
        public void Update()
        {
            _timePassed += Time.deltaTime;

            float curAlpha = FadeCurve.Evaluate(_timePassed);


            // Colour keys are white at both ends, so this replaces any colour the trail had with
            // white at the curve's alpha.
            Gradient newColorGradient = new Gradient();
            newColorGradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(curAlpha, 0), new GradientAlphaKey(curAlpha, 1) }
                );
            _trailRenderer.colorGradient = newColorGradient;
        }
    }
}
