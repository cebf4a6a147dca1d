// Stand-in for the Unity engine (UnityEngine.UI): ScrollRect positions, LayoutElement as a plain holder of its setting, GridLayoutGroup arranging its children.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left, right, top, bottom;
    }
}

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;
        public bool vertical = true;

        public float horizontalNormalizedPosition { get => Get(0); set => Set(0, value); }
        public float verticalNormalizedPosition { get => Get(1); set => Set(1, value); }

        RectTransform View => viewport != null ? viewport : (RectTransform)transform;

        // Along an axis, in the view's space: 0 = the content's left/bottom edge on the view's, 1 = its right/top edge on the view's.
        (float contentMin, float hidden, float viewMin) Extent(int axis)
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            var along = corners.Select(c => View.InverseTransformPoint(c)[axis]).ToArray();
            var view = View.rect;
            return (along.Min(), along.Max() - along.Min() - view.size[axis], view.min[axis]);
        }

        float Get(int axis)
        {
            var (cmin, hidden, vmin) = Extent(axis);
            return hidden <= 0f ? (vmin > cmin ? 1f : 0f) : (vmin - cmin) / hidden;
        }

        void Set(int axis, float value)
        {
            var (cmin, hidden, vmin) = Extent(axis);
            var shift = Vector3.zero;
            shift[axis] = vmin - value * hidden - cmin;
            content.position += View.TransformVector(shift);
        }
    }

    // Clips its children to its rect: the player does not see what lies wholly outside it.
    public class RectMask2D : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight = -1f;
    }

    // Lays its active children in cells, as Unity's grid does with its default corner, axis and alignment (upper left,
    // rows filled first), each frame before drawing.
    public class GridLayoutGroup : UIBehaviour
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Constraint constraint;
        public int constraintCount = 2;
        public Vector2 cellSize = new Vector2(100f, 100f), spacing;
        public RectOffset padding = new RectOffset();

        void LateUpdate()
        {
            var cells = transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).OfType<RectTransform>().ToList();
            int columns = Mathf.Max(1, constraint == Constraint.FixedColumnCount ? constraintCount
                : constraint == Constraint.FixedRowCount ? Mathf.CeilToInt(cells.Count / (float)constraintCount - 0.001f)
                : Mathf.FloorToInt((((RectTransform)transform).rect.width - padding.left - padding.right + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                cell.anchorMin = cell.anchorMax = new Vector2(0f, 1f);
                cell.sizeDelta = cellSize;
                cell.anchoredPosition = new Vector2(padding.left + (cellSize.x + spacing.x) * (i % columns) + cellSize.x * cell.pivot.x,
                    -padding.top - (cellSize.y + spacing.y) * (i / columns) - cellSize.y * (1f - cell.pivot.y));
            }
        }
    }
}
