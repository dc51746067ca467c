/*
 * Plays a scripted sequence in which speech dialogues alternate with tape dialogues, then loads
 * the next scene. Start locks the player, starts the scrolling star layers and triggers the first
 * speech. OnSpeechComplete and OnTapeComplete raise the shared speechCount and tapeCount and start
 * the next step, each with sound effects, screen animator triggers and timed waits. Later tapes
 * swap sky sprites for glitch images. PostEffectCoroutine reads speechCount to time a second ramp
 * of post-processing effects. Once tapeCount passes lastTapeIdNumber the scene changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class SecretRelicCutscene : MonoBehaviour
{
    public SceneData goToScene;

    public TextBoxController textController;
    public DialogueTrigger dialogueTrigger;
    public Animator worldCanvasAnimator; 

    public Volume postEffectVolume;

    private Bloom b;
    private FilmGrain fg;
    private ChromaticAberration ca;
    private LensDistortion ld;

    public int skyBackgroundParallaxIndex = 1;

    /// <summary>
    /// pieces, renderers and the four bounds are overwritten at runtime by StarsParallax.
    /// </summary>
    [System.Serializable]
    public class StarsParallaxData
    {
        public SpriteRenderer renderer;
        public Transform[] pieces;
        public SpriteRenderer[] renderers;
        public Vector3 direction = new Vector3(-0.1f, -1);
        public float speed;

        public float minX;
        public float minY;
        public float maxX;
        public float maxY;
    }
    public StarsParallaxData[] starsParallaxes;

    /// <summary>
    /// Starts at -1 so the first glitch uses index 0.
    /// </summary>
    private int glitchIndex = -1;

    IEnumerator StarsParallax()
    {
        foreach (StarsParallaxData p in starsParallaxes)
        {
            // Each layer becomes a 2x2 tiling: the original plus copies below it, to its right and
            // diagonally below-right. The wrap bounds lie one sprite size around the original's
            // world position.
            p.pieces = new Transform[4];
            p.renderers = new SpriteRenderer[4];

            p.pieces[0] = p.renderer.transform;
            p.renderers[0] = p.renderer;

            p.pieces[1] = Instantiate(p.pieces[0], p.pieces[0].parent);
            p.pieces[1].localPosition = p.pieces[0].localPosition + new Vector3(0, -p.renderer.bounds.size.y, 0);
            p.renderers[1] = p.pieces[1].GetComponent<SpriteRenderer>();


            p.pieces[2] = Instantiate(p.pieces[0], p.pieces[0].parent);
            p.pieces[2].localPosition = p.pieces[0].localPosition + new Vector3(p.renderer.bounds.size.x, 0, 0);
            p.renderers[2] = p.pieces[2].GetComponent<SpriteRenderer>();

            p.pieces[3] = Instantiate(p.pieces[0], p.pieces[0].parent);
            p.pieces[3].localPosition = p.pieces[0].localPosition + new Vector3(p.renderer.bounds.size.x, -p.renderer.bounds.size.y, 0);
            p.renderers[3] = p.pieces[3].GetComponent<SpriteRenderer>();

            p.minX = p.pieces[0].position.x - p.renderer.bounds.size.x;
            p.minY = p.pieces[0].position.y - p.renderer.bounds.size.y;
            p.maxX = p.pieces[0].position.x + p.renderer.bounds.size.x;
            p.maxY = p.pieces[0].position.y + p.renderer.bounds.size.y;
        }

        while (true)
        {
            yield return null;
            
            foreach (StarsParallaxData p in starsParallaxes)
            {
                Vector3 displace = p.direction * p.speed * Time.deltaTime;

                for (int i = 0; i < p.pieces.Length; i++)
                {
                    p.pieces[i].Translate(displace);

                    // Top
                    if (p.pieces[i].position.y >= p.maxY)
                    {
                        p.pieces[i].Translate(new Vector3(0, -2*p.renderer.bounds.size.y, 0));
                    }
                    // Bottom
                    else if (p.pieces[i].position.y <= p.minY)
                    {
                        p.pieces[i].Translate(new Vector3(0, 2 * p.renderer.bounds.size.y, 0));
                    }

                    // Right
                    if (p.pieces[i].position.x >= p.maxX)
                    {
                        p.pieces[i].Translate(new Vector3(-2 * p.renderer.bounds.size.x, 0, 0));
                    }
                    // Left
                    else if (p.pieces[i].position.x <= p.minX)
                    {
                        p.pieces[i].Translate(new Vector3(2 * p.renderer.bounds.size.x, 0, 0));
                    }
                }
            }
        }
    }

    public BackgroundMusicData bgmData;

    public AudioClip tape_in_SFX;
    public AudioClip tape_out_SFX;
    public AudioClip screen_onoff_SFX;

    public Sprite[] skyGlitches;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        PlayerMainController player = Globals.Player;
        player.SetCutsceneMode(true);
        player.move.AllowMovement = false;

        SceneAwaker.instance.cutsceneModeOnStart = true;

        // The sky and the first speech start after a one-second pause.
        yield return new WaitForSeconds(1f);

        // Sky
        StartCoroutine(StarsParallax());

        // StarsParallax runs its setup loop before its first yield, so pieces and renderers are
        // filled before any tape reads them.
        StartSpeech();
    }

    [Header("Dialogue Ids")]
    public string speechBaseId = "Secret Relic Speech 0";
    public string tapeBaseId = "Secret Relic Tape 0";
    public int lastSpeechIdNumber = 5;
    public int lastTapeIdNumber = 5;
    /// <summary>
    /// The counters start at 1, so the first dialogue ids are the base id followed by 1, e.g.
    /// "Secret Relic Speech 01".
    /// </summary>
    private int speechCount = 1;
    private int tapeCount = 1;

    void StartSpeech()
    {
        Debug.Log(speechBaseId + speechCount.ToString());

        Dialogue.Trigger(speechBaseId + speechCount.ToString(), dialogueTrigger, SpeechComplete, true);
    }
    public  UnityEngine.Events.UnityEvent SpeechComplete;
    public void OnSpeechComplete()
    {
        speechCount++;

        StartCoroutine(StartTapeCoroutine());
    }

    IEnumerator StartTapeCoroutine()
    {
        AudioManager.PlaySFX(tape_in_SFX, AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);

        yield return new WaitForSeconds(1.5f);

        worldCanvasAnimator.SetTrigger("TurnOn");
        AudioManager.PlaySFX(screen_onoff_SFX, AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);


        yield return new WaitForSeconds(1f);

        // The music starts only with the first tape.
        if (tapeCount == 1)
        {
            AudioManager.PlayBGM(bgmData, 0, bgmData.maxVolume, false, AudioManager.LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE);
        }

        // Glitch
        if (tapeCount >= 3)
        {
            glitchIndex++;
            if (glitchIndex < skyGlitches.Length)
            {
                for (int i = 0; i < starsParallaxes[skyBackgroundParallaxIndex].pieces.Length; i++)
                {
                    starsParallaxes[skyBackgroundParallaxIndex].renderers[i].sprite = skyGlitches[glitchIndex];
                }
            }
        }

        Debug.Log(tapeBaseId + tapeCount.ToString());

        Dialogue.Trigger(tapeBaseId + tapeCount.ToString(), dialogueTrigger, TapeComplete, true);
    }
    public UnityEngine.Events.UnityEvent TapeComplete;
    public void OnTapeComplete()
    {
        tapeCount++;

        StartCoroutine(TakeOffTapeCoroutine());

    }

    IEnumerator TakeOffTapeCoroutine()
    {
        AudioManager.PlaySFX(tape_out_SFX, AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);

        yield return new WaitForSeconds(1.5f);

        worldCanvasAnimator.SetTrigger("TurnOff");
        AudioManager.PlaySFX(screen_onoff_SFX, AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);
        yield return new WaitForSeconds(2.5f);
        // With lastTapeIdNumber 5, finishing tape 5 makes tapeCount 6 and ends the cutscene.
        if (tapeCount > lastTapeIdNumber)
        {
            CutSceneComplete();
        }
        else
        {
            // Post Effect Start
            if (tapeCount == 5)
            {
                StartCoroutine(PostEffectCoroutine());
            }

            StartSpeech();
        }
    }

    IEnumerator PostEffectCoroutine()
    {
        // The profile must contain all four overrides, because the code below uses them without
        // null checks.
        postEffectVolume.profile.TryGet(out b);
        postEffectVolume.profile.TryGet(out fg);
        postEffectVolume.profile.TryGet(out ld);
        postEffectVolume.profile.TryGet(out ca);

        // For a single frame to get enabled setting
        yield return null;

        b.active = true;
        fg.active = true;
        ld.active = true;
        ca.active = true;


        float maxChromaticAberration=0.2f;
        float maxBoomIntensity=0.5f;
        float maxFilmGrainIntensity=0.5f;

        float time = 5;
        float timer=0;
        float rate=0;

        // This is a linear ramp over 5 seconds. Mathf.Lerp clamps the rate, so overshooting on the
        // last frame stays at the maximum.
        while (timer<time)
        {
            yield return null;

            timer += Time.deltaTime;
            rate = timer / time;

            b.intensity.value = Mathf.Lerp(0, maxBoomIntensity, rate);
            ca.intensity.value = Mathf.Lerp(0, maxChromaticAberration, rate);
            fg.intensity.value = Mathf.Lerp(0, maxFilmGrainIntensity, rate);
        }

        // With the default ids, speechCount reaches 6 only after speech 5 completes.
        while (speechCount < 6)
        {

            yield return null;
        }
        
        // The second ramp starts again from 0, so the intensities drop back and then climb to
        // double the earlier targets.
        maxChromaticAberration = 0.4f;
        maxBoomIntensity = 1f;
        maxFilmGrainIntensity = 1f;

        time = 5;
        timer = 0;
        rate = 0;


        while (timer < time)
        {
            yield return null;

            timer += Time.deltaTime;
            rate = timer / time;

            b.intensity.value = Mathf.Lerp(0, maxBoomIntensity, rate);
            ca.intensity.value = Mathf.Lerp(0, maxChromaticAberration, rate);
            fg.intensity.value = Mathf.Lerp(0, maxFilmGrainIntensity, rate);
        }

        yield return null;

        float lensDistMin = -0.2f;
        float lensDistMax = 0.2f;

        rate = 0;
        float speed = 0.1f;
        int dir=1;
        
        // Lens distortion bounces between about -0.2 and 0.2 at 0.1 per second, and can overshoot
        // by one frame's step before it turns. The loop has no exit and runs until the object goes
        // away.
        while (true)
        {
            yield return null;
            rate += dir * speed * Time.deltaTime;
            ld.intensity.value = rate;

            
            if (rate > lensDistMax)
            {
                dir = -1;
            }

            if (rate < lensDistMin)
            {
                dir = 1;
            }
        }
    }

    void CutSceneComplete()
    {
        // The music fades out while the next scene loads.
        AudioManager.FadeBGM(2f);
        Debug.Log("Complete");
        SceneLoader.instance.LoadScene(goToScene, 0, Color.black, false, null);
    }
}
