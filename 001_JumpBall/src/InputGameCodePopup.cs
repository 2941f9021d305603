/*
 * Room-code entry popup. ConfirmOpen stores the check and create callbacks, keeping earlier ones
 * when given null. It fills the field when a room code is supplied, then opens. Confirming passes
 * non-empty text to the check callback; empty text shows a localized error instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Honeti;

public class InputGameCodePopup : CustomPopup
{
    public GameObject RoomCodeField;
    public GameObject ErrorMsg;

    public System.Action<string> mCheckRoomCode;
    public System.Action<string> mCreateAction;

    void Start()
    {
        // The error message starts hidden.
        if (ErrorMsg != null)
        {
            ErrorMsg.SetActive(false);
        }
    }

    public void ConfirmOpen(System.Action<string> createAction, System.Action<string> action, string room)
    {
        if (action != null)
        {
            mCheckRoomCode = action;
        }
        if (createAction != null)
        {
            mCreateAction = createAction;
        }

        if (!string.IsNullOrEmpty(room))
        {
            RoomCodeField.GetComponent<InputField>().text = room;
        }

        Open();
    }


    public void outAction()
    {
        Close();
    }

    public void ConfirmCheckRoomCode()
    {
        string roomCodeValue = RoomCodeField.GetComponent<InputField>().text;

        if (roomCodeValue != null && !roomCodeValue.Equals(string.Empty))
        {
            // The popup closes before the check callback runs.
            outAction();
            mCheckRoomCode(roomCodeValue);
        }
        else
        {
            setErrorMesage(I18N.instance.getValue("^POPS_NO_EMPTY"));
        }
    }

    public void CreateRoom()
    {
        // The current text is passed on unchecked, even when it is empty.
        mCreateAction(RoomCodeField.GetComponent<InputField>().text);
    }

    public void setErrorMesage(string msg)
    {
        ErrorMsg.GetComponent<Text>().text = msg;
        ErrorMsg.SetActive(true);
    }
}
