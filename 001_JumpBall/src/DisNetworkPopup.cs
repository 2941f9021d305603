/*
 * Network-loss popup that inherits all of its behaviour from CustomPopup.
 */
using UnityEngine;

public class DisNetworkPopup : CustomPopup
{

}
