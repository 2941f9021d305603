/*
 * Spawns a pick-up prefab under RootPlaneMisc at a given X/Z position, with its height and uniform
 * scale looked up from its value, and returns its controller with pCount set to that value. Before
 * spawning, it counts a reporting event when the fallen tile under the position has the local
 * player's color. While the guide is in state Act3, it also turns on the new pick-up's highlight.
 */
using UnityEngine;

public class PickUpsGenerator : MonoBehaviour {

    public Transform pickUpPrefab;

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    public PickUpController generatePickUp(Vector3 position, int value)
    {
        TileController tc = GameController.Instance.MapController.getFalledTileWithCoordinate(position);
       
        if (tc!=null && GameController.Instance.MyPlayerMove.MyColor == tc.Color) {
            GameController.Instance.mEventRepotController.MineProducePickupInterval += 1;
        }

        float pickUpScale;
        float yPosition;
        JumpBall.MasterClientShare.PickUpToLevelUtility.GetPickUpScaleAndYWithValue(value, out pickUpScale, out yPosition);
    
        Vector3 instanctiatePosition = new Vector3(position.x, yPosition, position.z);

        Transform pickUp = (Transform)Instantiate(pickUpPrefab, instanctiatePosition, Quaternion.Euler(Vector3.right * 90),GameController.Instance.RootPlaneMisc.transform);
        // Position and rotation are reassigned as local values, so the coordinates end up relative
        // to RootPlaneMisc rather than world space.
        pickUp.localPosition = instanctiatePosition;
        pickUp.localRotation = Quaternion.Euler(Vector3.right * 90);

        pickUp.localScale = new Vector3(pickUpScale, pickUpScale, pickUpScale);
        PickUpController pickUpController = pickUp.transform.GetComponent<PickUpController>();
        pickUpController.setPCount(value);

        if (GuideController.NeedGuide && GuideController.Instance.Fsm.ActiveStateName == "Act3") {
            pickUpController.UpdateHighlightUI(true);
        }

        return pickUpController;
    }
}
