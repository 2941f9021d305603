/*
 * Keeps the loading-screen status text moving forward through a fixed ranking of stage keys and
 * reports each change to a callback. The constructor starts at LOAD_CONNECT and calls the callback
 * at once, so it needs a non-null delegate. UpdateLoadingDesc then switches only to a known key
 * whose priority is at least the current one.
 */
using System.Collections.Generic;

public class LoadingDescItem
{
    public LoadingDescItem(string _translateKey, float _priority)
    {
        translateKey = _translateKey;
        priority = _priority;
    }

    public string translateKey
    {
        get;
        set;
    }
    public float priority
    {
        get;
        set;
    }
}
public class LoadingDesc
{
    LoadingDescItem currentLoadingDescItem;
    Dictionary<string, LoadingDescItem> loadingDescItems = new Dictionary<string, LoadingDescItem>();
    public UpdateLoadingDescDelegate mUpdateLoadingDescDelegate;
    public delegate void UpdateLoadingDescDelegate(string desc);
    public LoadingDesc(UpdateLoadingDescDelegate updateLoadingDescDelegate)
    {
        LoadingDescItem item = new LoadingDescItem("LOAD_CONNECT", 1);
        currentLoadingDescItem = item;
        loadingDescItems[item.translateKey] = item;

        item = new LoadingDescItem("LOAD_GET_USER", 2);
        loadingDescItems[item.translateKey] = item;

        item = new LoadingDescItem("LOAD_DOWNLOAD", 3);
        loadingDescItems[item.translateKey] = item;

        item = new LoadingDescItem("LOAD_EXTRACTION", 4);
        loadingDescItems[item.translateKey] = item;

        item = new LoadingDescItem("LOAD_SCENE", 5);

        mUpdateLoadingDescDelegate = updateLoadingDescDelegate;

        mUpdateLoadingDescDelegate(GetCurrentLoadingDescText());

    }

    public string GetCurrentLoadingDescText()
    {
        return "^" + currentLoadingDescItem.translateKey;
    }

    /// <summary>
    /// Keys not in the table are ignored. Example: from LOAD_GET_USER (2), LOAD_DOWNLOAD (3) is
    /// taken and reported and LOAD_CONNECT (1) is dropped. Sending LOAD_DOWNLOAD again fires the
    /// callback again, because equal priority passes the check.
    /// </summary>
    public void UpdateLoadingDesc(string key)
    {
        if (loadingDescItems.ContainsKey(key))
        {
            LoadingDescItem item = loadingDescItems[key];
            if (item.priority >= currentLoadingDescItem.priority)
            {
                currentLoadingDescItem = item;
                mUpdateLoadingDescDelegate(GetCurrentLoadingDescText());
            }
        }
    }
}
