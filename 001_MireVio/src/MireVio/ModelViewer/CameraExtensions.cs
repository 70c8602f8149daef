/*
 * Scales the object so its bounds' extents have a magnitude of about 10 (when resizeObject is
 * true), then moves it so those bounds centre on the world origin, as long as the computed
 * distance is a number.
 */
using TriLibCore.Extensions;
using UnityEngine;

namespace MireVio.ModelViewer
{
    public static class CameraExtensions
    {
        public static void FitObjectToCameraBounds(this Camera camera, GameObject gameObject, float distance, bool resizeObject = true)
        {
            var bounds = gameObject.CalculateBounds();
            if (resizeObject)
            {
                // The scale factor is 10 divided by the current extent magnitude, so extents of
                // magnitude 2 multiply the scale by 5; the bounds are recalculated afterwards
                // because the move below uses their new centre.
                gameObject.transform.localScale *= 10.0f / bounds.extents.magnitude;
                bounds = gameObject.CalculateBounds();
            }
            var d = bounds.extents.magnitude / (2f * Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad)) * distance;
            if(!float.IsNaN(d))
            {
                gameObject.transform.position = -bounds.center;
            }
        }
    }
}
