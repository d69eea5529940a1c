// Stand-in for UnityEngine.RectTransformUtility: in this flat model a screen point is a world point,
// so the camera plays no part.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            // A rect scaled to nothing has no plane for the point to fall on.
            return rect.lossyScale.x != 0f && rect.lossyScale.y != 0f;
        }
    }
}
