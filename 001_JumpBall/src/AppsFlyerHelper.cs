using UnityEngine;

/// <summary>
/// Sets up install tracking once the scene starts; the callbacks go to the object named in
/// loadConversionData.
/// </summary>
public class AppsFlyerHelper : MonoBehaviour
{
    public static AppsFlyerHelper instance;
    /// <summary>
    /// Must be replaced by a real key before init can report anything.
    /// </summary>
    public static string APPS_FLYER_KEY = "YOUR_APPSFLYER_DEV_KEY";
    public static string IOS_APP_ID = "YOUR_IOS_APP_ID";

    // Start is called before the first frame update
    void Start()
    {
        instance = this;
        // The app id passed here is the product name, not IOS_APP_ID.
        AppsFlyer.setAppID(Application.productName);
        AppsFlyer.init(APPS_FLYER_KEY);
        AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
    }

    // Update is called once per frame
    void Update()
    {

    }
}
