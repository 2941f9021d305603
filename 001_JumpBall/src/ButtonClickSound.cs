/*
 * Hooks the required Button's click event in Start. When an AudioManager instance exists, the
 * click goes through it so the global sound switch applies; otherwise the assigned clickSound
 * source plays.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonClickSound : MonoBehaviour
{
    private Button button;
    public AudioSource clickSound;
    // Use this for initialization
    void Start()
    {
        button = gameObject.GetComponent<Button>();
        if (button != null)
         {
             button.onClick.AddListener(OnClickCallBack);
         }
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnClickCallBack()
    {
        if (AudioManager.instance != null)
            AudioManager.instance.PlayClickButtonAudio();

        else if (null != clickSound)
            clickSound.Play();
    }
}
