/*
 * Sits on a child of a participant object and finds that participant lazily from its parent. It
 * converts positions between world space and the RootPlaneCenter frame. When the local, non-killed
 * participant touches a collider tagged "Pick Up", it plays the eat sound, sends an EatPickUp
 * command with the pick-up's local X and Z, and counts the event.
 */
using UnityEngine;


public class PlayerModelController : MonoBehaviour
{
    private ParticipantBase _pb;

    private ParticipantBase pb {
        get {
            if(_pb == null)
            {
                // Looked up once; after that the cached participant is returned even if the parent
                // changes.
                _pb = ParticipantBase.GetParticipantBase(transform.parent.gameObject);
            }
            return _pb;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    // 等于原RootPlane为X-Z平面时新的坐标系中的点（transform.localPosition换算）
    public Vector3 PositionRelationToRootPlane
    {
        get
        {
            Vector3 innerPosition = GameController.Instance.RootPlaneCenter.transform.InverseTransformPoint(transform.position);
            return innerPosition;
        }
        set
        {
            Vector3 position = GameController.Instance.RootPlaneCenter.transform.TransformPoint(value);
            transform.position = position;

            Vector3 localPosition = pb.transform.InverseTransformPoint(position);
            transform.localPosition = localPosition;
        }
    }
		
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Pick Up") && pb.canEatPickUpWithoutBeAttacked && pb.isMine && pb.Fsm.ActiveStateName != "BeKilled")
        {
            pb.playGameAudioWithName("8_eat", true, false);
            // Only X and Z are sent, as a Vector2; the pick-up's height is dropped.
            CommandReceiver.Instance.SendCommand("EatPickUp", pb.PlayerId, new Vector2(other.transform.localPosition.x, other.transform.localPosition.z));

            GameController.Instance.mEventRepotController.MineEatPickupInterval += 1;
        }
    }    
}
