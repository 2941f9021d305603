/*
 * Switches a player between a lion and a dog skin by id and plays their idle, start and hit
 * animations by toggling GameObjects. Setting SkinId to "101" or "102" activates the matching skin
 * root, and SkinModelRenderer then lazily takes the renderer and Animator from that skin's idle
 * object. The start and hit animations toggle objects on both skins at once and return both to
 * idle after a fixed delay.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSkinModelController : MonoBehaviour
{
    public List<string> skinModelIdList = new List<string> { "101", "102" };
    
    public GameObject lionSkinGO;
    public GameObject dogSkinGO;

    public GameObject dogIdleObj;
    public GameObject dogBeAttackedObj;
    public GameObject dogStartObj;
    public GameObject lionIdleObj;
    public GameObject lionBeAttackedObj;
    public GameObject lionStartObj;



    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    private string _skinId;
    private Animator _animator;
    private Renderer _skinModelRenderer;
    public string SkinId
    {
        get { return _skinId; }
        set
        {
            _skinId = value;
            // Other ids store the value but activate nothing, and the setter never deactivates the
            // other skin.
            if (value == "101")
            {
                lionSkinGO.SetActive(true);
            }
            else if (value == "102")
            {
                dogSkinGO.SetActive(true);
            }
        }
    }

    public Renderer SkinModelRenderer
    {
        get
        {
            if (SkinId == "101")
            {
                // The renderer and Animator are cached on first access, so changing SkinId
                // afterward still returns the first skin's renderer.
                if (_skinModelRenderer == null)
                {
                    _skinModelRenderer = lionIdleObj.GetComponentInChildren<Renderer>();
                    _animator = lionIdleObj.GetComponent<Animator>();
                }
                return _skinModelRenderer;
            }
            else if (SkinId == "102")
            {
                if (_skinModelRenderer == null)
                {
                    _skinModelRenderer = dogIdleObj.GetComponentInChildren<Renderer>();
                    _animator = dogIdleObj.GetComponent<Animator>();
                }
                return _skinModelRenderer;
            }
            return null;
        }
    }

    public void PlayIdleAnimation()
    {
        // _animator is assigned only inside SkinModelRenderer, so that getter must have run with
        // SkinId "101" or "102" before this is called.
        _animator.SetTrigger("PlayIdle");
    }

    public void PlayBeAttackedAnimation()
    {
        dogIdleObj.SetActive(false);
        dogStartObj.SetActive(false);

        dogBeAttackedObj.SetActive(true);

        lionIdleObj.SetActive(false);
        lionStartObj.SetActive(false);
        lionBeAttackedObj.SetActive(true);

        // After 2 seconds EndAnimation shows the idle objects again; the start animation waits 6.7
        // seconds instead.
        Invoke("EndAnimation", 2);
    }

    public void PlayStartAnimation()
    {
        dogIdleObj.SetActive(false);
        dogStartObj.SetActive(true);
        dogBeAttackedObj.SetActive(false);

        lionIdleObj.SetActive(false);
        lionStartObj.SetActive(true);
        lionBeAttackedObj.SetActive(false);

        Invoke("EndAnimation", 6.7f);
    }

    public void EndAnimation()
    {
        dogIdleObj.SetActive(true);
        dogBeAttackedObj.SetActive(false);
        dogStartObj.SetActive(false);

        lionIdleObj.SetActive(true);
        lionBeAttackedObj.SetActive(false);
        lionStartObj.SetActive(false);
    }
}
