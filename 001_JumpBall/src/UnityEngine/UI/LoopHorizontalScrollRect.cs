/*
 * Horizontal version of LoopScrollRect that supplies the x-axis size and vector helpers.
 * UpdateItems adds or removes cells at either end so the content keeps covering the viewport.
 */
using UnityEngine;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Loop Horizontal Scroll Rect", 50)]
	[DisallowMultipleComponent]
	public class LoopHorizontalScrollRect : LoopScrollRect
	{
		protected override float GetSize(RectTransform item)
		{
			// Spacing plus the grid cell width or the preferred width, e.g. 10 + 100 = 110.
			float size = contentSpacing;
			if (m_GridLayout != null)
			{
				size += m_GridLayout.cellSize.x;
			}
			else
			{
				size += LayoutUtility.GetPreferredWidth(item);
			}
			return size;
		}
		
		protected override float GetDimension(Vector2 vector)
		{
			return vector.x;
		}
		
		protected override Vector2 GetVector(float value)
		{
			// Negative x, e.g. 50 gives (-50, 0).
			return new Vector2(-value, 0);
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			directionSign = 1;
			GridLayoutGroup layout = content.GetComponent<GridLayoutGroup>();
			// Only grids with a FixedRowCount constraint are accepted; any other constraint only
			// logs an error.
			if (layout != null && layout.constraint != GridLayoutGroup.Constraint.FixedRowCount)
			{
				Debug.LogError("[LoopHorizontalScrollRect] unsupported GridLayoutGroup constraint");
			}
		}

		protected override bool UpdateItems(Bounds viewBounds, Bounds contentBounds)
		{
			bool changed = false;
			if (viewBounds.max.x > contentBounds.max.x)
			{
				float size = NewItemAtEnd();
				if (size > 0)
				{
					// Raising the threshold to 1.1 times the added cell's size (200 gives 220)
					// means a cell that was just added is not removed on the next pass.
					if (threshold < size)
					{
						threshold = size * 1.1f;
					}
					changed = true;
				}
			}
			else if (viewBounds.max.x < contentBounds.max.x - threshold)
			{
				float size = DeleteItemAtEnd();
				if (size > 0)
				{
					changed = true;
				}
			}
			
			// Each end gets at most one add or delete per call. The method returns true if either
			// end changed.
			if (viewBounds.min.x < contentBounds.min.x)
			{
				float size = NewItemAtStart();
				if (size > 0)
				{
					if (threshold < size)
					{
						threshold = size * 1.1f;
					}
					changed = true;
				}
			}
			else if (viewBounds.min.x > contentBounds.min.x + threshold)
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
