using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The AI difficulty panel: one button per level, usable once SelectedDifficultyManager has
/// unlocked that level.
/// </summary>
public class SelectedDifficultyUIController : MonoBehaviour
{
    public Button buttonLv1;
    public Button buttonLv2;
    public Button buttonLv3;
    public Button buttonLv4;

    public void UpdateUI()
    {
        SelectedDifficultyManager.Instance.TryToUnlockSomeLevel();
        List<DifficultyEntry> entries = SelectedDifficultyManager.Instance.DifficultyEntryList;
        Button[] buttons = { buttonLv1, buttonLv2, buttonLv3, buttonLv4 };
        for (int i = 0; i < buttons.Length && i < entries.Count; i++)
        {
            buttons[i].interactable = entries[i].mUnlock;
        }
    }

    /// <summary>
    /// A level button: plays against bots of that level (1 to 4).
    /// </summary>
    public void SelectLevel(int level)
    {
        DebugConfigController.AIDifficultyLevel = level;
        CanvasUseItemController.instance.PlayDidClicked();
    }
}
