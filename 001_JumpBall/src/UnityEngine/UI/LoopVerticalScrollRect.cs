/*
 * Vertical form of the looping scroll rect: it measures items by height, runs content in the
 * negative direction, and keeps enough items alive to fill the viewport. UpdateItems compares the
 * viewport's bottom and top with the content's, adding an item where there is a gap and removing
 * one where content overhangs by more than threshold.
 */
namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Loop Vertical Scroll Rect", 51)]
    [DisallowMultipleComponent]
    public class LoopVerticalScrollRect : LoopScrollRect
    {
        protected override float GetSize(RectTransform item)
        {
            // An item's step is the spacing plus either the grid's fixed cell height or the item's
            // preferred layout height.
            float size = contentSpacing;
            if (m_GridLayout != null)
            {
                size += m_GridLayout.cellSize.y;
            }
            else
            {
                size += LayoutUtility.GetPreferredHeight(item);
            }
            return size;
        }

        protected override float GetDimension(Vector2 vector)
        {
            return vector.y;
        }

        protected override Vector2 GetVector(float value)
        {
            return new Vector2(0, value);
        }

        protected override void Awake()
        {
            base.Awake();

            // Sets the direction sign the base class uses for vertical content.
            directionSign = -1;
            GridLayoutGroup layout = this.content.GetComponent<GridLayoutGroup>();
            // A grid layout is only supported with a fixed column count; other constraints are
            // logged as errors but not blocked.
            if (layout != null && layout.constraint != GridLayoutGroup.Constraint.FixedColumnCount)
            {
                Debug.LogError("[LoopHorizontalScrollRect] unsupported GridLayoutGroup constraint");
            }
        }

        protected override bool UpdateItems(Bounds viewBounds, Bounds contentBounds)
        {
            bool changed = false;
            // A gap of under one unit at the bottom triggers a new item at the end.
            if (viewBounds.min.y < contentBounds.min.y + 1)
            {   
                float size = NewItemAtEnd();
                if (size > 0)
                {
                    // Threshold grows to 1.1 times the largest item seen, e.g. a 100-tall item
                    // raises it to 110, so an item just added is not deleted on the next pass.
                    if (threshold < size)
                        threshold = size * 1.1f;

                    changed = true;
                }
            }
            else if (viewBounds.min.y > contentBounds.min.y + threshold)
            {
                float size = DeleteItemAtEnd();
                if (size > 0)
                {
                    changed = true;
                }
            }

            // Same add and remove rule at the top edge, using the start of the item list.
            if (viewBounds.max.y > contentBounds.max.y - 1)
            {
                float size = NewItemAtStart();
                if (size > 0)
                {
                    if (threshold < size)
                        threshold = size * 1.1f;

                    changed = true;
                }
            }
            else if (viewBounds.max.y < contentBounds.max.y - threshold)
            {
                float size = DeleteItemAtStart();
                if (size > 0)
                {
                    changed = true;
                }
            }
            return changed;
        }
    }
}
