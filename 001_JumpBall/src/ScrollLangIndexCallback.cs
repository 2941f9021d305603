using Honeti;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List cell of LanguagePopup's LoopScrollRect: it shows the language of its index in
/// LangController.dicLang, and its button makes that language the game's.
/// </summary>
public class ScrollLangIndexCallback : MonoBehaviour
{
    public Text mLangText;
    public LanguageCode mLangCode;

    void ScrollCellIndex(int idx)
    {
        mLangCode = LangController.Instance.dicLang[idx];
        mLangText.text = mLangCode.ToString();
    }

    public void OnLangClick()
    {
        LangController.Instance.setLangCode(mLangCode);
        LanguagePopup.Instance.Close();
    }
}
