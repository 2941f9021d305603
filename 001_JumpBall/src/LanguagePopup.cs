/*
 * Language list popup: sets the loop scroll's cell count to the number of languages in
 * LangController and refreshes the cells.
 */
using UnityEngine;
using UnityEngine.UI;
using Honeti;

public class LanguagePopup : CustomPopup
{
    public static LanguagePopup Instance;
    public LoopScrollRect mLoopScrollRect;
    /// <summary>
    /// Start publishes the instance and loads the list once.
    /// </summary>
    void Start()
    {
        Instance = this;
        loadLang();
    }

    void Update()
    {
    }
    public void loadLang()
    {
        mLoopScrollRect.totalCount = LangController.Instance.dicLang.Count;
        mLoopScrollRect.RefreshCells();
    }

}
