/*
 * Plays the game's sounds on nine AudioSource components taken from this GameObject by index,
 * loading clips through AssetLoader and caching them by name. One-shot game sounds play at once.
 * Other game, kill-voice and voice requests go into per-source queues, and Update starts the head
 * of each queue when its source is idle. The music and sound switches are static, so they outlive
 * any single instance. Background music and the chest track are switched by number in switchBGM.
 * The queue lists are created by init, which Start runs, so the queueing methods need init to have
 * run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    //gameAudioRes
    static AudioClip clickButtonAc;


    static AudioClip bgmMenuAc;
    static AudioClip bgmNormalAc;
    static AudioClip bgmTenseAc;
    static AudioClip bgmChestAc;

    /// <summary>
    /// Cache shared by all instances; if AssetLoader returned null for a name, that name is looked
    /// up again on the next request.
    /// </summary>
    static Dictionary<string, AudioClip> audioResource = new Dictionary<string, AudioClip>();
    /// <summary>
    /// playSound controls the clips returned by AudioClipWithName and the effect sources; playMusic
    /// controls whether background music is started.
    /// </summary>
    static bool playSound = true;
    static bool playMusic = true;

    /// <summary>
    /// Static; a second AudioManager in a later scene still runs init for its own queue lists.
    /// </summary>
    static bool inited = false;

    /// <summary>
    /// Per-instance first-in-first-out queues, drained one clip at a time by keepPlayTheFormestAC.
    /// </summary>
    List<AudioClip> gameClipsQueue;
    List<AudioClip> killClipsQueue;
    List<AudioClip> voiceClipsQueue;



    /// <summary>
    /// Set in Awake, so the most recently awakened AudioManager replaces any earlier one.
    /// </summary>
    public static AudioManager instance;
    private AudioSource _bgmAus;
    private AudioSource _gameAus;
    private AudioSource _voiceAus;
    private AudioSource _killVoiceAus;
    private AudioSource _aus;
    private AudioSource _slowdownAus;
    private AudioSource _coinAus;
    private AudioSource _gemAus;
    private AudioSource _chestAus;

    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The null check catches a later instance whose own queue lists were never created, even
        // though the static flag is already true.
        if (!inited || gameClipsQueue == null)
        {
            init();
        }
    }

    public void init()
    {
        clickButtonAc = AssetLoader.Instance.GetAudioClip("1_button");

        //bg
        bgmMenuAc = AssetLoader.Instance.GetAudioClip("bgm_menu1");
        bgmNormalAc = AssetLoader.Instance.GetAudioClip("bgm_normal1");
        bgmTenseAc = AssetLoader.Instance.GetAudioClip("bgm_tense1");
        bgmChestAc = AssetLoader.Instance.GetAudioClip("CrateopenBGM");

        gameClipsQueue = new List<AudioClip>();
        killClipsQueue = new List<AudioClip>();
        voiceClipsQueue = new List<AudioClip>();

        // The click source keeps this clip loaded, so PlayClickButtonAudio only has to call Play.
        aus.clip = clickButtonAc;

        inited = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Each queue feeds its own source. For example, with two queued game clips the first
        // starts on the next frame the source is idle, and the second waits until the first has
        // finished.
        keepPlayTheFormestAC(gameClipsQueue, gameAus);
        keepPlayTheFormestAC(killClipsQueue, killVoiceAus);
        keepPlayTheFormestAC(voiceClipsQueue, voiceAus);
    }


    public void playGameAudioWithName(string audioName, bool oneShot = true)
    {

        if (oneShot)
        {
            // PlayOneShot layers the clip over whatever the game source is already playing, while
            // queued clips wait their turn.
            gameAus.PlayOneShot(AudioClipWithName(audioName));
        }
        else
        {
            gameClipsQueue.Add(AudioClipWithName(audioName));
        }

    }

    public void playKillVoiceAudioWithName(string audioName)
    {

        // Stops only the voice clip now playing. Queued voice clips still start later, whenever
        // the voice source is idle again.
        voiceAus.Stop();
        killClipsQueue.Add(AudioClipWithName(audioName));
    }

    public void playVoiceAudioWithName(string audioName, bool needStop)
    {
        if (needStop)
        {
            voiceAus.Stop();
        }
        voiceClipsQueue.Add(AudioClipWithName(audioName));
    }

    void keepPlayTheFormestAC(List<AudioClip> tACQueue, AudioSource audio)
    {
        // A new clip starts only on an idle source, so a queued clip never cuts off the current
        // one. An entry may be null, because AudioClipWithName returns null while sound is off.
        if (tACQueue.Count > 0 && !audio.isPlaying)
        {
            audio.Stop();
            audio.clip = tACQueue[0];
            tACQueue.RemoveAt(0);
            audio.Play();
        }
    }
    /// <summary>
    /// Looks the name up in the cache and loads and stores it on a miss. While sound is off it
    /// returns null even though the clip is still cached.
    /// </summary>
    public static AudioClip AudioClipWithName(string audioName)
    {
        AudioClip tAC;
        audioResource.TryGetValue(audioName, out tAC);
        if (tAC == null)
        {
            tAC = AssetLoader.Instance.GetAudioClip(audioName);
            audioResource[audioName] = tAC;
        }
        if (playSound) {
            return tAC;
        }
        return null;
    }


    /// <summary>
    /// Each source property reads all AudioSource components on first use and keeps the one at a
    /// fixed index: 0 music, 1 game, 2 voice, 3 kill voice, 4 click, 5 slowdown, 6 coin, 7 gem, 8
    /// chest. The component order on the GameObject must match this.
    /// </summary>
    protected AudioSource bgmAus
    {
        get
        {
            if (_bgmAus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _bgmAus = audioSources[0];
            }
            return _bgmAus;
        }
    }
    protected AudioSource gameAus
    {
        get
        {
            if (_gameAus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _gameAus = audioSources[1];
            }
            return _gameAus;
        }
    }
    protected AudioSource voiceAus
    {
        get
        {
            if (_voiceAus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _voiceAus = audioSources[2];
            }
            return _voiceAus;
        }
    }
    protected AudioSource killVoiceAus
    {
        get
        {
            if (_killVoiceAus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _killVoiceAus = audioSources[3];
            }
            return _killVoiceAus;
        }
    }
    protected AudioSource aus
    {
        get
        {
            if (_aus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _aus = audioSources[4];
            }
            return _aus;
        }
    }

    protected AudioSource slowdownAus
    {
        get
        {
            if (_slowdownAus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _slowdownAus = audioSources[5];
            }
            return _slowdownAus;
        }
    }
    protected AudioSource coinAus
    {
        get
        {
            if (_coinAus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _coinAus = audioSources[6];
            }
            return _coinAus;
        }
    }
    protected AudioSource gemAus
    {
        get
        {
            if (_gemAus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _gemAus = audioSources[7];
            }
            return _gemAus;
        }
    }
    protected AudioSource chestAus
    {
        get
        {
            if (_chestAus == null)
            {
                var audioSources = GetComponents<AudioSource>();
                _chestAus = audioSources[8];
            }
            return _chestAus;
        }
    }


    public void PlayClickButtonAudio() {
        if (playSound)
        {
            aus.Play();
        }
    }

    public void switchBGM(int bgmNum)
    {
        if (bgmNum == 0)
        {
            Debug.Log("切换播放主菜单音乐");
        }
        // The switch happens only while music is playing or no music clip is set yet; after
        // StopBGM, a call does nothing.
        if (bgmAus.isPlaying || bgmAus.clip == null)
        {
            // Values 0 to 2 pick a music clip, and 0 also stops the chest track. Value 3 starts
            // the chest track on its own source and leaves the music clip unchanged. Any other
            // value clears the music clip.
            switch (bgmNum)
            {
                case 0:
                    bgmAus.clip = bgmMenuAc;
                    if (chestAus.isPlaying) {
                        chestAus.Stop();
                    }
                    break;
                case 1:
                    bgmAus.clip = bgmNormalAc;
                    break;
                case 2:
                    bgmAus.clip = bgmTenseAc;
                    break;
                case 3:
                    if (chestAus != null) {
                        chestAus.clip = bgmChestAc;
                        chestAus.Play();
                    }
                    break;
                default:
                    bgmAus.clip = null;
                    break;
            }
            // Restarts the music source from the beginning even when the clip did not change, as
            // with value 3.
            if (playMusic)
            {
                bgmAus.Play();
                Debug.LogFormat("切换并重头开始播放音乐{0}", bgmNum);
            }
        }
    }

    //重头开始播放当前音乐
    public void PlayBGM() {
        if (!bgmAus.isPlaying && playMusic)
        {
            bgmAus.Play();
            Debug.LogFormat("重头开始播放音乐");
        }
    }

    public void StopBGM() {
        if (bgmAus.isPlaying) {
            bgmAus.Stop();
        }
    }

    public void PlaySlowdown() {
        if (!slowdownAus.isPlaying && playSound) {
            slowdownAus.Play();
        }
    }

    public void StopSlowdown() {
        if (slowdownAus.isPlaying) {
            slowdownAus.Pause();
        }
    }

    /// <summary>
    /// While the coin sound is still playing, further calls are ignored rather than restarting it.
    /// The scheduled StopCoin cuts it off after 0.6 seconds.
    /// </summary>
    public void PlayCoin() {
        if (!coinAus.isPlaying && playSound)
        {
            coinAus.Play();
            Invoke("StopCoin", 0.6f);
        }
    }

    public void StopCoin() {
        if (coinAus.isPlaying)
        {
            coinAus.Stop();
        }
    }

    /// <summary>
    /// Works like PlayCoin on the gem source, with the same 0.6-second cutoff.
    /// </summary>
    public void PlayGem()
    {
        if (!gemAus.isPlaying && playSound)
        {
            gemAus.Play();
            Invoke("StopGem", 0.6f);
        }
    }

    public void StopGem()
    {
        if (gemAus.isPlaying)
        {
            gemAus.Stop();
        }
    }

    /// <summary>
    /// Sets the flag and then restarts the current clip. StopMusic clears the flag, so later
    /// switchBGM and PlayBGM calls stay silent.
    /// </summary>
    public void PlayMusic() {
        playMusic = true;
        PlayBGM();
    }

    public void StopMusic() {
        playMusic = false;
        StopBGM();
    }

    /// <summary>
    /// Only flips the flag. Effects already playing keep going, and queued entries keep draining.
    /// </summary>
    public void PlaySound() {
        playSound = true;
    }

    public void StopSound() {
        playSound = false;
    }

    public bool GetPlaySound() {
        return playSound;
    }

    public void bgmVolumeDown(float downward) {
        bgmAus.volume -= downward;
    }

    public void bgmVolumeNoraml() {
        bgmAus.volume = 1f;
    }

    /// <summary>
    /// Caps the volume at 1. For example, 0.9 plus 0.3 becomes 1 rather than 1.2.
    /// </summary>
    public void bgmVolumeUp(float upward) {
        if (bgmAus.volume + upward > 1f)
        {
            bgmAus.volume = 1f;
        }
        else {
            bgmAus.volume += upward;
        }
    }

    public void playMenuJumpOneShot() {
        playGameAudioWithName("1.MenuJump", true);
    }

    /// <summary>
    /// Builds the clip name from the number, so 3 becomes denglong_3.
    /// </summary>
    public void playDengLondSound(int num) {
        playGameAudioWithName("denglong_" + num, true);
    }
}
