// Stand-in for the Unity engine API (UnityEngine.RectOffset, UnityEngine.UI layout: LayoutGroup, GridLayoutGroup, LayoutElement, LayoutUtility): the members the app's layout subclasses override and call; no layout pass runs by itself.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        private Vector2 _totalPreferredSize = new Vector2(-1f, -1f);

        public RectOffset padding { get; set; } = new RectOffset();

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        // Answers LayoutUtility.GetPreferredSize for the group's own rect; -1 until set.
        internal float GetTotalPreferredSize(int axis)
        {
            return _totalPreferredSize[axis];
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            _totalPreferredSize[axis] = totalPreferred;
        }

        // Anchors the child to the top left and places it along the axis, x growing right and
        // y growing down.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = anchoredPosition;
        }
    }

    // Keeps its cell size and spacing; the children are not moved.
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }

    public static class LayoutUtility
    {
        // A LayoutElement's or LayoutGroup's preferred size when it has one, else the rect's size.
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            LayoutElement element = rect.GetComponent<LayoutElement>();
            float preferred = element == null ? -1f : axis == 0 ? element.preferredWidth : element.preferredHeight;
            LayoutGroup group = rect.GetComponent<LayoutGroup>();
            if (preferred < 0f && group != null)
                preferred = group.GetTotalPreferredSize(axis);
            if (preferred < 0f)
                preferred = rect.rect.size[axis];
            return preferred;
        }
    }
}
