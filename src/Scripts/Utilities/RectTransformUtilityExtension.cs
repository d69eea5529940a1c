using UnityEngine;

namespace BraviLor.Scripts.Utilities
{
    public static class RectTransformUtilityExtension
    {
        /// <summary>
        /// This method takes a pivot point (0.5f, 0.5f) and lets the user scale the image using that pivot as the focus.
        /// This requires a custom method since RectTransform doesn't have a proper Scale function.
        /// This method was orignially based on StackExchange Post:
        /// http://answers.unity3d.com/questions/875228/changing-anchorpoint-of-recttransform-without-affe.html
        /// but has since been rewritten.
        /// </summary>
        public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
        {

            // The pivot shift is converted into local units, so the rect stays put on screen when
            // the pivot changes.
            Vector2 deltaPivot = rectTransform.pivot - pivot;
            deltaPivot.Scale(rectTransform.rect.size);
            deltaPivot.Scale(rectTransform.localScale);
            deltaPivot = rectTransform.rotation * deltaPivot;

            rectTransform.pivot = pivot;
            rectTransform.localPosition -= (Vector3)deltaPivot;

        }

        /// <summary>
        /// Shifts the destination by 360 for the shorter turn: current 350, destination 10 gives
        /// 370. Shifts at most once.
        /// </summary>
        public static float ClosestDestinationDegrees(this float destinationAngle, float currentAngle)
        {
            var delta = currentAngle - destinationAngle;
            if (delta > 180)
            {
                return destinationAngle + 360f;
            }

            if (delta < -180)
            {
                return destinationAngle - 360f;
            }
            
            return destinationAngle;
        }

        public static float SnapAngle(this float angle, float snapDegrees = 90)
        {
            // Nearest multiple for non-negative angles, halves rounding down: 100 → 90, 140 → 180,
            // 45 → 0.
            var snap = angle % snapDegrees;

            if (snap > snapDegrees * .5f)
            {
                return angle + snapDegrees - snap;
            }
            
            return angle - snap;
        }
    }
}
