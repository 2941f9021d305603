/*
 * Plays the game-over ball drop for the local player. The ball copies the player's scale, color
 * and skin, hangs with all movement frozen for 0.4 s, and is then released with a downward impulse
 * scaled by GetScaleRate. Until it settles, Update adds a scaled gravity force each frame. Its
 * first collision plays a squash animation, starts all four tile animations and flags the
 * game-over popup; 0.5 s later EndStiffeAnimation freezes the ball again and stops the extra
 * gravity.
 */
using UnityEngine;

public class GameOverBallAnimationController : MonoBehaviour
{
    Rigidbody ballRigidBody;

    private bool didFall = false;
    private bool didPlayRotateAnim = false;

    public GameObject Tile1;
    public GameObject Tile2;
    public GameObject Tile3;
    public GameObject Tile4;
    public GameObject Player;
    public Projector projector;
    public GameOverPopup mGameOverPopup;

    void Start()
    {
        ballRigidBody = GetComponent<Rigidbody>();
        // Freezing every position axis keeps the ball in place until fall releases the Y axis.
        ballRigidBody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;

        //prepare player size and color
        if (GameController.Instance.MyPlayer.GetActive() == false || GameController.Instance.MyPlayerMove.Fsm.ActiveStateName == "FallDie" || GameController.Instance.MyPlayerMove.Fsm.ActiveStateName == "BeKilled")
        {
            // A player that is hidden or in the FallDie or BeKilled state has no usable live
            // scale, so a fixed 0.3 is used.
            Player.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        }
        else
        {
            Player.transform.localScale = GameController.Instance.MyPlayer.transform.localScale;
        }
        UpdateProjector();

        GetComponent<Renderer>().material.color = GameController.Instance.MyPlayerMove.Renderer.material.color;
        ChangeSkin(GameController.Instance.MyPlayerMove.MySkin);

        Invoke("fall", 0.4f);
    }

    void UpdateProjector()
    {
        // The shadow size follows the ball: with a scale equal to basicScale and a scale rate of 1
        // it is 0.2.
        projector.orthographicSize = 0.2f * Player.transform.localScale.x / DebugConfigController.basicScale * GameController.Instance.GetScaleRate();
    }

    public void ChangeSkin(string skinId)
    {
        // An empty id keeps the copied tint, and default skins keep it as well.
        if (skinId.Length > 0)
        {
            SkinEntry skin = SkinDao.Instance.GetSkinEntry(skinId);
            if (skin.Default)
            {
                return;
            }
            switch (skin.ColorChange)
            {
                case ColorChangeType.NotChange:
                    // Color is reset to white so the skin texture is not tinted; NotChange skins
                    // load texture "1".
                    GetComponent<Renderer>().material.color = Color.white;
                    GetComponent<Renderer>().material.mainTexture = AssetLoader.Instance.GetTexture("UISprites/skins/GameSkin/" + skinId + "/1");
                    break;
                case ColorChangeType.ChangeColor:
                    GetComponent<Renderer>().material.color = Color.white;
                    // ChangeColor skins load the texture named after the player's color.
                    GetComponent<Renderer>().material.mainTexture = AssetLoader.Instance.GetTexture("UISprites/skins/GameSkin/" + skinId + "/" + GameController.Instance.MyPlayerMove.MyColor.ToString());
                    break;
                default:
                    break;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!didFall)
        {
            // Extra gravity divided by the scale rate, applied until EndStiffeAnimation sets
            // didFall.
            ballRigidBody.AddForce(new Vector3(0f, Physics.gravity.y * (1 / GameController.Instance.GetScaleRate()), 0f), ForceMode.Force);
        }
    }

    void fall()
    {
        ballRigidBody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
		Vector3 fallSpeed = new Vector3(0f, DebugConfigController.downBasicSpeed, 0f);
		fallSpeed *= GameController.Instance.GetScaleRate ();
        // Releases Y and applies the fall impulse once, scaled like the rest of the scene.
        ballRigidBody.AddForce(fallSpeed, ForceMode.Impulse);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Only the first collision plays the landing effects.
        if (!didPlayRotateAnim)
        {
            Animator animator = GetComponent<Animator>();
            animator.SetFloat("StiffeSpeed", 2);
            animator.SetInteger("AnimationInt", 4);
            Invoke("EndStiffeAnimation", 0.5f);
            Animation tileAnimation = Tile1.GetComponent<Animation>();
            tileAnimation.Play();
            Animation tileAnimation2 = Tile2.GetComponent<Animation>();
            tileAnimation2.Play();
            Animation tileAnimation3 = Tile3.GetComponent<Animation>();
            tileAnimation3.Play();
            Animation tileAnimation4 = Tile4.GetComponent<Animation>();
            tileAnimation4.Play();
            mGameOverPopup.needInAction = true;
            didPlayRotateAnim = true;
        }
    }

    public void EndStiffeAnimation()
    {
        Animator animator = GetComponent<Animator>();
        animator.SetInteger("AnimationInt", 0);
        // Re-freezes all axes so the ball stays where it landed.
        ballRigidBody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
        didFall = true;
    }
}
