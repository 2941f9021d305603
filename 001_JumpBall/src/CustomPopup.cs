/*
 * Stores optional confirm, cancel and other-button callbacks, then opens through Popup's Open or
 * OpenWithCanvas. The button handlers run the matching callback and usually close the popup. A
 * null argument never clears a stored callback, so a callback from an earlier open stays until a
 * non-null one replaces it.
 */
using UnityEngine;
using System;

public class CustomPopup : Popup
{
    /// <summary>
    /// When true, Cancel and Confirm run their callback but leave the popup open;
    /// OtherButtonDidClicked closes regardless of this flag.
    /// </summary>
    public bool noClose = false;
    private System.Action confirmCallback;
    private System.Action cancelCallback;
    private System.Action otherButtonCallback;

    public void OpenWithAction(System.Action confirmAction)
    {
        if(confirmAction != null)
        {
            confirmCallback = confirmAction;
        }

        Open();
    }

    public void OpenWithActions(System.Action cancelAction, System.Action confirmAction)
    {
        if (cancelAction != null)
        {
            cancelCallback = cancelAction;
        }
        if (confirmAction != null)
        {
            confirmCallback = confirmAction;
        }
        Open();
    }

    public void OpenInCanvasWithAction(System.Action confirmAction)
    {
        if (confirmAction != null)
        {
            confirmCallback = confirmAction;
        }

        OpenWithCanvas();
    }

    public void OpenInCanvasWithActions(System.Action cancelAction, System.Action confirmAction)
    {
        if (cancelAction != null)
        {
            cancelCallback = cancelAction;
        }
        if (confirmAction != null)
        {
            confirmCallback = confirmAction;
        }
        OpenWithCanvas();
    }

    public void OpenWithActionsAndOther(System.Action cancelAction, System.Action confirmAction, System.Action otherAction)
    {
        if (cancelAction != null)
        {
            cancelCallback = cancelAction;
        }
        if (confirmAction != null)
        {
            confirmCallback = confirmAction;
        }
        if (otherAction != null)
        {
            otherButtonCallback = otherAction;
        }
        Open();
    }

    public void Cancel() 
    {
        if(cancelCallback != null)
        {
            cancelCallback.Invoke();
        }

        if (!noClose)
        {
            Close();
        }
    }

    public void Confirm() 
    {
        if(confirmCallback != null)
        {
            confirmCallback.Invoke();
        }
        
        if (!noClose)
        {
            Close();
        }
    }
    public void OtherButtonDidClicked()
    {
        if (otherButtonCallback != null)
        {
            otherButtonCallback.Invoke();
        }

        Close();
    }

    /// <summary>
    /// Runs the confirm callback and never closes, whatever noClose is.
    /// </summary>
    public void ConfirmNotClose()
    {
        if (confirmCallback != null)
        {
            confirmCallback.Invoke();
        }
    }

    public void ConfirmWithoutClose()
    {
        if (confirmCallback != null)
        {
            confirmCallback.Invoke();
        }
        // Close is scheduled by name 30 seconds later instead of running now.
        Invoke("Close", 30f);
    }

    void Update()
    {
       
    }
}
