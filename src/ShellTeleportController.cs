/*
 * Links three teleport shells through global game variables. Touching a shell marks its id active
 * and recounts the active shells. Teleport requests choose a target shell and run a coroutine:
 * cutscene mode, a frozen screenshot on the overlay, then the player moves to the target while a
 * shader wipe reveals the new view. A sound, a spin and outline colour changes run alongside, and
 * the original sorting layers come back at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShellTeleportController : MonoBehaviour, IVariableReferencer
{
    private const int South = 0;
    private const int East = 1;
    private const int West = 2;

    private int teleportId = -1;
    private RenderTexture screenshot;

    public ShellTeleportController SouthTP;
    public ShellTeleportController EastTP;
    public ShellTeleportController WestTP;

    [Header("Animation")]
    public Color animationColor = Color.cyan;
    public float minAlphaCut = -0.3f;
    public float maxAlphaCut = 1f;
    public float animTime = 2f;

    public RawImage overlayRenderer;

    [Header("Sound")]
    public AudioClip audioClip;
    public AudioSource audioSource;
    public float soundDelay = 0;

    void Start()
    {
        // A shell gets its id only if one of its own three references points to it; otherwise
        // teleportId stays -1.
        if (this.gameObject == SouthTP.gameObject) teleportId = South;
        if (this.gameObject == EastTP.gameObject) teleportId = East;
        if (this.gameObject == WestTP.gameObject) teleportId = West;
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// For example, id 1 gives "vulcano_teleport_1_active". All shells build the same names, so
    /// each one can read the others' state.
    /// </summary>
    string VarNameForTeleportId(int id) => "vulcano_teleport_" + id + "_active";

    bool IsTeleportActive(int id) => Globals.Variables.GetBool(VarNameForTeleportId(id));

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.isPlayer()) return;
        Globals.Variables.SetBool(VarNameForTeleportId(teleportId), true);
        RecalcCalculatedVars();
    }

    /// <summary>
    /// Counts ids 0 to 2, so the result is 0 to 3; with South and West active it stores 2.
    /// </summary>
    void RecalcCalculatedVars()
    {
        int count = 0;
        for (int i = 0; i < 3; i++) if (IsTeleportActive(i)) count++;
        Globals.Variables.SetVarObject("v_active_teleports", count);
    }

    /// <summary>
    /// Checks the order South, East, West and takes the first active shell that isn't this one. If
    /// there is none, other stays -1 and Teleport logs an error.
    /// </summary>
    public void TeleportToFirstOther()
    {
        int other = -1;
        for (int i = 0; i < 3; i++)
        {
            if (IsTeleportActive(i) && i != teleportId)
            {
                other = i;
                break;
            }
        }
        Teleport(other);
    }

    public void TeleportSouth()
    {
        Teleport(South);
    }
    public void TeleportEast()
    {
        Teleport(East);
    }
    public void TeleportWest()
    {
        Teleport(West);
    }

    /// <summary>
    /// An id outside the three constants, or an unassigned reference, logs an error and returns
    /// without starting the animation.
    /// </summary>
    public void Teleport(int id)
    {
        ShellTeleportController target = null;
        switch (id)
        {
            case South:
                target = SouthTP;
                break;
            case East:
                target = EastTP;
                break;
            case West:
                target = WestTP;
                break;
        }
        if (target == null)
        {
            Debug.LogError(id + " is not a valid teleportId");
            return;
        }

        StartCoroutine(TeleportAnimation(target));
    }

    IEnumerator TeleportAnimation(ShellTeleportController target)
    {
        var player = Globals.Player;
        SpriteRenderer targetSRenderer = target.GetComponentInParent<SpriteRenderer>();

        player.SetCutsceneMode(true);

        // A freeze frame of the scene, without the text box, shown on the overlay and then wiped
        // away.
        // This shell's previous screenshot is freed once a new one takes the overlay.
        if (screenshot != null) { screenshot.Release(); Destroy(screenshot); }
        screenshot = GetScreenshotFromCameraAsRenderTexture(Camera.main);
        overlayRenderer.texture = screenshot;
        overlayRenderer.color = Color.white;
        Material mat = overlayRenderer.material;

        // The layer ids are saved so they can be restored after the wipe. Until then, the player,
        // its shadow and the target are raised to "Over UI" so they draw above the overlay.
        var pSortingLayer = player.renderer.sortingLayerID;
        var tSortingLayer = targetSRenderer.sortingLayerID;

        targetSRenderer.sortingLayerName = "Over UI";
        player.renderer.sortingLayerName = "Over UI";
        player.shadowRenderer.sortingLayerName = "Over UI";

        // The player keeps its offset from the shell. With this shell at (0,0) and the player at
        // (1,-2), the difference is (-1,2), so a target at (10,5) puts the player at (11,3).
        var difference = transform.position - player.transform.position;

        player.transform.position = target.transform.position - difference;

        player.mana.StartSpinAnimation();

        LerpOutlineColor(targetSRenderer,
            Color.black,
            animationColor
        );

        // Scheduled soundDelay seconds from here, so it runs alongside the wipe rather than after
        // it.
        Utils.ExecuteDelayed(PlaySound, this, soundDelay);
        // This coroutine waits here while the overlay material's AlphaMaskAdder runs from
        // minAlphaCut to maxAlphaCut over animTime.
        yield return Anims.Lerp(
            minAlphaCut, maxAlphaCut, animTime,
            true, (t) => { mat.SetFloat("AlphaMaskAdder", t); }
        );

        targetSRenderer.sortingLayerID = tSortingLayer;
        player.renderer.sortingLayerID = pSortingLayer;
        player.shadowRenderer.sortingLayerID = pSortingLayer;

        player.mana.StopSpinAnimation();
        // LerpOutlineColor starts its own coroutine and returns at once, so this fade runs during
        // the wait below.
        LerpOutlineColor(targetSRenderer,
            animationColor,
            Color.black
        );

        yield return new WaitForSeconds(0.5f);

        player.SetCutsceneMode(false);
    }

    void PlaySound() {
        if (audioSource && audioClip) {
            audioSource.PlayOneShot(audioClip);
        }
    }

    private void LerpOutlineColor(
        SpriteRenderer targetSRenderer,
        Color startOutlineColor,
        Color finalOutlineColor
        )
    {
        // Squaring t makes the colour change slowly at first: at t = 0.5 the colour is a quarter
        // of the way from start to final.
        StartCoroutine(Anims.RepeatEnumerator(0.3f, (float t) => {
            Color color = Color.Lerp(
                startOutlineColor,
                finalOutlineColor,
                t * t
                );
            targetSRenderer.material.SetColor("_Color", color);
            return false;
        }, false));
    }

    /// <summary>
    /// The text box is hidden for the render so it doesn't appear in the freeze frame. The camera
    /// target and the active texture are reset to null afterwards so normal rendering to the screen
    /// resumes.
    /// </summary>
    RenderTexture GetScreenshotFromCameraAsRenderTexture(Camera mCamera)
    {
        int width = mCamera.pixelWidth;
        int height = mCamera.pixelHeight;
        var rect = new Rect(0, 0, width, height);
        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        var result = new Texture2D(width, height, TextureFormat.RGBA32, false);
        
        GameObject textBox = GameObject.FindWithTag("TextBox");
        textBox.SetActive(false);

        mCamera.targetTexture = renderTexture;
        mCamera.Render();
        RenderTexture.active = renderTexture;
        // Copied into a Texture2D, but the method returns the RenderTexture itself, so the copy
        // is destroyed.
        result.ReadPixels(rect, 0, 0);
        Destroy(result);
        mCamera.targetTexture = null;
        RenderTexture.active = null;

        textBox.SetActive(true);

        return renderTexture;
    }

    /// <summary>
    /// Reports the variable name for this shell's own id to the variables visualizer.
    /// </summary>
    public List<VariableReference> GetVariableReferences() {
        var ret = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(ret, VarNameForTeleportId(teleportId), this);
        return ret;
    }
}
