// Stand-in for UnityEngine.UI's layout components: LayoutElement, Horizontal/VerticalLayoutGroup,
// AspectRatioFitter, LayoutRebuilder, and the enums TextAnchor and CanvasUpdate. There is no layout
// engine: the groups and elements only hold their settings. The aspect-ratio fitter keeps its own
// rule (re-applied each frame and on a forced rebuild), since callers size media by it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum CanvasUpdate
    {
        Prelayout,
        Layout,
        PostLayout,
        PreRender,
        LatePreRender
    }

    public class LayoutElement : UIBehaviour
    {
        public float flexibleWidth = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        private AspectMode _aspectMode;
        private float _aspectRatio = 1f;

        public AspectMode aspectMode
        {
            get => _aspectMode;
            set
            {
                _aspectMode = value;
                Apply();
            }
        }

        public float aspectRatio
        {
            get => _aspectRatio;
            set
            {
                _aspectRatio = value;
                Apply();
            }
        }

        protected override void OnEnable() => Apply();

        private void LateUpdate() => Apply();

        internal void Apply()
        {
            if (!isActiveAndEnabled || transform is not RectTransform rect || _aspectRatio <= 0f)
                return;
            switch (_aspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.rect.width / _aspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.rect.height * _aspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    Vector2 parent = rect.parent is RectTransform p ? p.rect.size : Vector2.zero;
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.one;
                    rect.anchoredPosition = Vector2.zero;
                    // Fit: the side that would overflow takes the parent's size; envelope: the other one.
                    bool widthLimits = parent.x < parent.y * _aspectRatio;
                    rect.sizeDelta = widthLimits == (_aspectMode == AspectMode.FitInParent)
                        ? new Vector2(0f, parent.x / _aspectRatio - parent.y)
                        : new Vector2(parent.y * _aspectRatio - parent.x, 0f);
                    break;
            }
        }
    }

    public static class LayoutRebuilder
    {
        // No layout engine: a forced rebuild re-applies the fitters under the root.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (AspectRatioFitter fitter in layoutRoot.GetComponentsInChildren<AspectRatioFitter>())
                fitter.Apply();
        }
    }
}
