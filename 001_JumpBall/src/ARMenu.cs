/*
 * Drives the AR permission screen for camera, location and Bluetooth. On enable it hides itself
 * off-screen behind a loading popup and asks the native plugin for camera and location status. It
 * also reads the Bluetooth state directly. Each result sets a static ready flag, updates the label
 * and its ARPermissionButtonController, and marks that check as detected. Once all three are
 * detected, detectTotalPermissions closes the popup and either continues automatically or brings
 * the screen back so the player can grant what is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using JumpBall.MasterClientShare;

public class ARMenu : MonoBehaviour {

    /// <summary>
    /// Set in Awake; the last instance to wake replaces any earlier one.
    /// </summary>
    public static ARMenu Instance = null;
    public CartoonMenuController cartoonMenuController;

    public Text textCameraStatus;
    public Text textBluetoothStatus;
    public Text textLocationStatus;
    public LocalMultiPlayPair localMultiPlayPair;
    public Button buttonGoOn;

    /// <summary>
    /// Main-menu objects toggled together; ToggleUIElement skips any slot left empty.
    /// </summary>
    public GameObject obj1, obj2, obj3, obj4, obj5, obj6, obj7, obj8, obj9;

    public ARPermissionButtonController cameraBtnController,
    locationBtnController,
    blueBtnController;

    /// <summary>
    /// Static, so readiness survives disabling this object and is shared by every ARMenu; OnEnable
    /// shows the stored Bluetooth value before checking again.
    /// </summary>
    private static bool isCameraReady,
    isBluetoothReady,
    isLocationReady;

    void Awake()
    {
        Instance = this;
    }

    public void ToggleMainMenuUIElements(bool active)
    {
        ToggleUIElement (obj1, active);
        ToggleUIElement (obj2, active);
        ToggleUIElement (obj3, active);
        ToggleUIElement (obj4, active);
        ToggleUIElement (obj5, active);
        ToggleUIElement (obj6, active);
        ToggleUIElement (obj7, active);
        ToggleUIElement (obj8, active);
        ToggleUIElement (obj9, active);
    }

    private void ToggleUIElement(GameObject obj, bool active)
    {
        if (obj != null) {
            obj.SetActive (active);
        }
    }

    public void OnButtonBack()
    {
        gameObject.SetActive (false);
        ToggleMainMenuUIElements (true);
        AudioManager.instance.playGameAudioWithName ("13.MenuBack", true);
    }

    public void OnButtonCamera()
    {
        iOSEvtebexPlugins.InitCamera ();
        Dictionary<string, object> map = EventRepotController.getUnRelateGameReportDicBase ();
        DortevoReport.Send (EventTag.AR_CAMERA, map);
    }

    /// <summary>
    /// No plugin request is made for Bluetooth: the player only gets a localized alert, and a later
    /// state change arrives through BluetoothStateChangedDelegate.
    /// </summary>
    public void OnButtonBluetooth()
    {
        PopupsManager.Instance.OpenOneAlertPopup (Honeti.I18N.instance.getValue ("^TIL_BL"), Honeti.I18N.instance.getValue ("^TIL_BL_CC_OPEN"), null);
        Dictionary<string, object> map = EventRepotController.getUnRelateGameReportDicBase ();
        DortevoReport.Send (EventTag.AR_BLUETOOTH, map);
    }

    public void OnButtonLocation()
    {
        iOSEvtebexPlugins.InitLocation ();
        Dictionary<string, object> map = EventRepotController.getUnRelateGameReportDicBase ();
        DortevoReport.Send (EventTag.AR_LOCATION, map);
    }

    /// <summary>
    /// Camera readiness is not checked here. Location plus Bluetooth leads to local multiplayer
    /// pairing, and any other combination leads to endless mode.
    /// </summary>
    public void OnButtonGoOn()
    {
        gameObject.SetActive (false);

        if (isLocationReady && isBluetoothReady) {
            localMultiPlayPair.gameObject.SetActive (true);
            localMultiPlayPair.InitLocalMultiPlay ();
        } else {
            cartoonMenuController.HeroDidPick (GameMode.Endless);
        }
    }

    public void BluetoothStateChangedDelegate(BluetoothLowEnergyState state)
    {   
        textBluetoothStatus.text = state.ToString ();
        // Any state other than POWERED_ON counts as not ready.
        if (state == BluetoothLowEnergyState.POWERED_ON) {
            isBluetoothReady = true;
            if (blueBtnController != null) {
                blueBtnController.TogglePermission (true);
            }
        } else {
            isBluetoothReady = false;
            if (blueBtnController != null) {
                blueBtnController.TogglePermission (false);
            }
        }
        blueDetected = true;
        detectTotalPermissions ();
    }

    private void OnEnable()
    {   
        // Order matters here. The screen is hidden and Go On is locked before any status arrives,
        // and the callback object name is set before the status queries.
        requestPermissionsLoading ();
        buttonGoOn.interactable = false;
        iOSEvtebexPlugins.SetCallbackObjectName (gameObject.name);
        textBluetoothStatus.text = isBluetoothReady ? Honeti.I18N.instance.getValue ("^BL_OK") : Honeti.I18N.instance.getValue ("^BL_NOT_AVA");

        if (blueBtnController != null) {
            blueBtnController.TogglePermission (isBluetoothReady);
        }
        iOSEvtebexPlugins.GetCameraStatus ();
        iOSEvtebexPlugins.GetLocationStatus ();
        // Subscribed here and removed in OnDisable, so the handler is attached only while the
        // screen is enabled.
        BluetoothState.BluetoothStateChangedEvent += BluetoothStateChangedDelegate;
        BluetoothState.Init (true);
        // Bluetooth is read synchronously, so its check counts as detected at once; camera and
        // location wait for their callbacks.
        blueDetected = true;
        if (BluetoothState.GetBluetoothLEStatus () == BluetoothLowEnergyState.POWERED_ON) {
            isBluetoothReady = true;
            if (blueBtnController != null) {
                blueBtnController.TogglePermission (true);
            }
        } else {
            isBluetoothReady = false;
            if (blueBtnController != null) {
                blueBtnController.TogglePermission (false);
            }
        }

        detectTotalPermissions ();
    }

    void Update()
    {
    }

    void OnDisable()
    {
        BluetoothState.BluetoothStateChangedEvent -= BluetoothStateChangedDelegate;
    }

    public void OnCallbackCameraStatus(string status)
    {
        textCameraStatus.text = status;
        // Only the exact string "Authorized" counts as granted; any other text, including an empty
        // one, leaves the camera not ready.
        if (status == "Authorized") {
            isCameraReady = true;
            if (cameraBtnController != null) {
                cameraBtnController.TogglePermission (true);
            }
    
        } else {
            isCameraReady = false;
            if (cameraBtnController != null) {
                cameraBtnController.TogglePermission (false);
            }
        }
        cameraDetected = true;
        detectTotalPermissions ();

        Debug.LogFormat ("OnCallbackCameraStatus={0}", status);
    }

    /// <summary>
    /// Updates the flag, button and label only; it neither marks Bluetooth as detected nor reruns
    /// detectTotalPermissions.
    /// </summary>
    public void OnCallbackBluetoothStatus(string status)
    {
        if (status == "Authorized") {
            isBluetoothReady = true;
            if (blueBtnController != null) {
                blueBtnController.TogglePermission (true);
            }
    
        } else {
            isBluetoothReady = false;
            if (blueBtnController != null) {
                blueBtnController.TogglePermission (false);
            }
        }
        textBluetoothStatus.text = status;
        
       
        Debug.LogFormat ("OnCallbackBluetoothStatus={0}", status);
    }

    /// <summary>
    /// Each detected flag records that its check has reported, and together they gate closing the
    /// loading popup.
    /// </summary>
    private bool cameraDetected = false;
    private bool locationDetected = false;
    private bool blueDetected = false;

    public void OnCallbackLocationStatus(string status)
    {
        if (status == "Authorized") {
            isLocationReady = true;
            if (locationBtnController != null) {
                locationBtnController.TogglePermission (true);
            }
        } else {
            isLocationReady = false;
            if (locationBtnController != null) {
                locationBtnController.TogglePermission (false);
            }
        }
        textLocationStatus.text = status;
        locationDetected = true;
        detectTotalPermissions ();
        Debug.LogFormat ("OnCallbackLocationStatus={0}", status);
    }

    private void UpdateButtonGoOnInteractive()
    {
        // Only ever enables the button; OnEnable is where it gets disabled.
        if (isCameraReady && isLocationReady && isBluetoothReady) {
            buttonGoOn.interactable = true;
        }
    }

    private void requestPermissionsLoading()
    {
        // Moving the screen far off-screen keeps it active. Deactivating it would run OnDisable
        // and drop the Bluetooth subscription.
        base.gameObject.transform.localPosition = new Vector3 (9999, 0, 0);
        PopupsManager.Instance.OpenLoadingPopup (" ");
    }

    private void detectTotalPermissions()
    {
        UpdateButtonGoOnInteractive ();
        // Nothing happens until all three checks have reported. Then, with all three ready, the
        // menu continues on its own. If, say, only location is denied, the screen returns to zero
        // position for the player.
        if (cameraDetected && locationDetected && blueDetected) {
            PopupsManager.Instance.CloseLoadingPopup ();
            if (isCameraReady && isLocationReady && isBluetoothReady) {
                OnButtonGoOn ();
            } else {
                gameObject.transform.localPosition = Vector3.zero;
            }
        }
    }
}
