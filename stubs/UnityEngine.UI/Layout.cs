// Stand-in for UnityEngine CanvasGroup, Canvas and UnityEngine.UI LayoutGroup, GridLayoutGroup, HorizontalLayoutGroup (Unity UI):
// SetLayout* places the active children in a grid / row (anchoredPosition, top-left start).
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : MonoBehaviour
    {
        public void SetLayoutHorizontal()
        {
            Arrange();
        }

        public void SetLayoutVertical()
        {
            Arrange();
        }

        protected abstract Vector2 CellPosition(int index, RectTransform child, ref float cursor);

        private void Arrange()
        {
            int index = 0;
            float cursor = 0f;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf) continue;
                var rt = child as RectTransform;
                Vector2 p = CellPosition(index++, rt, ref cursor);
                if (rt != null) rt.anchoredPosition = p;
                else child.localPosition = new Vector3(p.x, p.y, child.localPosition.z);
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing = Vector2.zero;
        /// <summary>
        /// Unity defaults this to 2 and uses it only with a fixed-count constraint; here it always
        /// sets the columns.
        /// </summary>
        public int constraintCount = 1;

        protected override Vector2 CellPosition(int index, RectTransform child, ref float cursor)
        {
            int columns = Mathf.Max(1, constraintCount);
            int col = index % columns, row = index / columns;
            if (child != null) child.sizeDelta = cellSize;
            // Assumes centre pivots and top-left anchors, which Unity's layout sets itself while
            // honouring pivot and padding.
            return new Vector2(col * (cellSize.x + spacing.x) + cellSize.x / 2f, -(row * (cellSize.y + spacing.y) + cellSize.y / 2f));
        }
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing;

        protected override Vector2 CellPosition(int index, RectTransform child, ref float cursor)
        {
            float width = child != null ? child.sizeDelta.x : 0f;
            if (index > 0) cursor += spacing;
            var p = new Vector2(cursor + width / 2f, 0f);
            cursor += width;
            return p;
        }
    }
}
