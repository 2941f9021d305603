/*
 * Drives the player's participant each frame. On the local instance it reads jump, joystick and
 * fireworks input, feeds events to the state machine, and tracks whether jump is held. A release,
 * or a forced release timed by Level, sends an EndJump command with the hold time in milliseconds
 * and reports it. Move slides the player across the RootPlaneBalls plane relative to the camera,
 * and FixedUpdate runs the shared base logic on every instance.
 */
using UnityEngine;
using System.Collections.Generic;
using com.talrevex.mekuru;

public class PlayerMove : ParticipantBase {

    void Awake()
    {
        if (photonView.isMine)
        {
            GameController.Instance.MyPlayer = gameObject;
            GameController.Instance.MyPlayerMove = this;

            GameUtils.SetLayerRecursively(this.gameObject, 15);
        }
        
        // Runs for local and remote instances alike, after the local registration above.
        BaseAwake();
    }

	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
        // Input and the base update both wait until the game reports initialization done.
        if (!GameController.Instance.IsInitFinished) return;

        BaseUpdate();
        
        if (isMine)
        {
            // Captured before ToJump is sent, so the check below sees the state the jump came
            // from.
            var preStateName = Fsm.ActiveStateName;

            if (ETCInput.GetButtonDown("button jump") || Input.GetKeyDown(KeyCode.Space))
            {
                if (GuideController.NeedGuide && GuideController.Instance.Fsm.ActiveStateName == "Act1")
                {
                    // 避免意外场景
                    return;
                }
                Fsm.SendEvent("ToJump");

                if (preStateName == "MOVE"
                    || preStateName == "IDLE")
                {
                    PressJump(true);
                    // The hold is capped by level: level 1 allows 0.24 seconds, level 4 allows
                    // 0.72, and level 5 allows 0.85 after a 0.03 cut; above level 5 no cap is
                    // scheduled.
                    if(Level < 5){
                        Invoke("ForceCancelPressJump",0.08f + 0.16f * Level);
                    }else if(Level == 5){
                        Invoke("ForceCancelPressJump",0.08f + 0.16f * Level - 0.03f);
                    }
                }
            }
            if (ETCInput.GetButtonUp("button jump") || Input.GetKeyUp(KeyCode.Space)) {
                if (GuideController.NeedGuide && GuideController.Instance.Fsm.ActiveStateName == "Act1")
                {
                    // 避免意外场景
                    return;
                }
                PressJump(false);
            }
            

            float h = ETCInput.GetAxis("Horizontal");
            float v = ETCInput.GetAxis("Vertical");

            // Any nonzero axis counts as moving; only exactly zero on both axes sends ToIdle, and
            // it is sent every such frame.
            if (h != 0 || v != 0){
                Fsm.SendEvent("ToMove");
                if (GuideTipController.instance != null)
                {
                    GuideTipController.instance.stopPCControlTip(false);
                }
            }else {
                Fsm.SendEvent("ToIdle");
            }

            if(ETCInput.GetButtonDown("button fireworks"))
            {
                if(GamePropUIController.Instance.useFireWorkProp()){//左下角 火箭道具按钮
                    // Fireworks are sent only when the prop was actually consumed.
                    SendRPCPlayFireworks();
                }
            }
        }
    }

    /// <summary>
    /// A press only arms pressJump and sets forceInJump to 11; this method only clears
    /// startPressJumpTime and never starts it. A release acts only when a press is pending and
    /// startPressJumpTime is nonzero. Example: a press timed from fixed time 3.00 and released at
    /// 3.45 sends EndJump with 450.
    /// </summary>
    void PressJump(bool isPress) {
        if(isPress && pressJump != isPress){
            pressJump = isPress;
            forceInJump = 11f;
        }

        if (!isPress && pressJump != isPress && startPressJumpTime != 0) {
            pressJump = isPress;
            forceInJump = 0;
            pressJumpDuring = Time.fixedTime - startPressJumpTime;
            // Reset to 0 so a second release is ignored until timing restarts.
            startPressJumpTime = 0;

            if(playingJumpSound){
                aus.Stop();
            }
            CommandReceiver.Instance.SendCommand("EndJump", PlayerId, ((int)(pressJumpDuring * 1000)));
			
			Dictionary<string,object> reportDic = GameController.Instance.mEventRepotController.getReportDicBase();
			// A null report base skips the analytics event, but the EndJump command has already
			// been sent.
			if (reportDic != null) {
				reportDic["T"] = ((int)(pressJumpDuring * 1000));
				DortevoReport.Send(EventTag.LONG_PRESS_JUMP, reportDic);
			}
        }
    }

    /// <summary>
    /// Invoked on a timer from Update; if the player already released, pressJump is false and
    /// nothing happens.
    /// </summary>
    private void ForceCancelPressJump()
    {
        if (pressJump)
        {
            PressJump(false);
        }
    }

    void FixedUpdate() {
        if (!GameController.Instance.IsInitFinished) return;
        //写在fixed update中的代码是不分房主和非房主都执行的
        BaseFixedUpdate();
    }

    public void Move(){
        if (GuideController.NeedGuide && GuideController.Instance.Fsm.ActiveStateName == "Act2")
        {
            return;
        }

        // The distance per frame is speed scaled by frame time, then scaled below by stick
        // magnitude.
        float finalSpeed = Time.deltaTime * speed;

        float h = ETCInput.GetAxis("Horizontal");
        float v = ETCInput.GetAxis("Vertical");
        Vector3 direction = new Vector3(h, 0, v);
        direction = direction.normalized;

        // 避免二倍速
        float fullValue = Mathf.Sqrt(h * h + v * v);
        // Example: h = 1 and v = 1 give a magnitude of about 1.414, so both are divided by it and
        // the step uses magnitude 1.
        if (fullValue > 1)
        {
            h = h / fullValue;
            v = v / fullValue;
            fullValue = 1;
        }

        // Convert joystick input in Worldspace coordinates
        Camera cm = Camera.main;

        
        Vector3 worldSpaceV = new Vector3(h, 0, v);
        // The stick vector is read as camera-relative and turned into a world direction.
        Vector3 transformed = cm.transform.TransformDirection(worldSpaceV);
        
        // Convert joystick input in RootPlane coordinates
        GameObject rootPlane = GameController.Instance.RootPlaneBalls;
        // The direction is then expressed in RootPlaneBalls local axes, so only its X and Z steer
        // on the plane and the local Y is kept.
        Vector3 direction2 = rootPlane.transform.InverseTransformDirection(transformed);
        
        // The target lies 10000 units out along that direction, so MoveTowards always moves the
        // full step of finalSpeed * fullValue instead of stopping at the target.
        Vector3 targetPosition = new Vector3(this.transform.localPosition.x + direction2.x * 10000, this.transform.localPosition.y, this.transform.localPosition.z + direction2.z * 10000);
        
        this.transform.localPosition = Vector3.MoveTowards(this.transform.localPosition, targetPosition, finalSpeed * fullValue);
    }
}
