using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Presses a button's label down with it: while the button is held, the child at the set index
/// moves down by the offset.
/// </summary>
public class ButtonClickTriggerListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Sibling index of the child that moves; none while it is out of range.
    /// </summary>
    public int childIndex = -1;
    /// <summary>
    /// Units the child moves down; 0 keeps it still.
    /// </summary>
    public int offset = 5;

    private Transform mMoved;
    private Vector3 mMovedBy;

    public void setChildTextViwe(int index)
    {
        childIndex = index;
    }

    public void setOffset(int units)
    {
        offset = units;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (mMoved == null && childIndex >= 0 && childIndex < transform.childCount)
        {
            mMoved = transform.GetChild(childIndex);
            mMovedBy = Vector3.down * offset;
            mMoved.localPosition += mMovedBy;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (mMoved != null)
        {
            mMoved.localPosition -= mMovedBy;
            mMoved = null;
        }
    }
}
