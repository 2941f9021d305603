using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The back (Escape) key: windows register a close action, and the key runs the newest one.
/// </summary>
public class ActiveWindowManager : MonoBehaviour
{
    public static ActiveWindowManager Instance;

    /// <summary>
    /// While set, the back key does nothing.
    /// </summary>
    public bool isFreezeEscape { get; set; }

    /// <summary>
    /// Each action with its keep flag.
    /// </summary>
    private List<KeyValuePair<Action, bool>> mCloseActions = new List<KeyValuePair<Action, bool>>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// An action registered again moves to the top. With keep set, the back key runs it without
    /// removing it, until PopDelegate does.
    /// </summary>
    public void registerCloseAction(Action closeAction, bool keep = false)
    {
        mCloseActions.RemoveAll(a => a.Key == closeAction);
        mCloseActions.Add(new KeyValuePair<Action, bool>(closeAction, keep));
    }

    /// <summary>
    /// Removes the newest close action.
    /// </summary>
    public void PopDelegate()
    {
        if (mCloseActions.Count > 0)
        {
            mCloseActions.RemoveAt(mCloseActions.Count - 1);
        }
    }

    void Update()
    {
        if (isFreezeEscape || mCloseActions.Count == 0 || !Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }
        KeyValuePair<Action, bool> top = mCloseActions[mCloseActions.Count - 1];
        if (!top.Value)
        {
            mCloseActions.RemoveAt(mCloseActions.Count - 1);
        }
        top.Key();
    }
}
