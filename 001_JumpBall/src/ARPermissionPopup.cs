/*
 * Declares a popup type that adds nothing to CustomPopup's inherited behavior.
 */
using UnityEngine;

public class ARPermissionPopup : CustomPopup {

}
