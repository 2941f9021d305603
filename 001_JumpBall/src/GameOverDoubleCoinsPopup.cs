using UnityEngine;

public class GameOverDoubleCoinsPopup : CustomPopup
{
    public void OpenWithCallBack(System.Action confirmAction, System.Action cancelAction)
    {
        OpenWithActions(cancelAction, confirmAction);
    }
}
