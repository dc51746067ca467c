/*
 * Acts as the access point for scene-wide objects: the player, sand palette, dialogue
 * encyclopedia, text box, camera manager and screen overlay. Most static properties go through
 * instance(), which finds the component on the GameController-tagged object on first use and
 * caches it. The variable store and the mirror states are static fields, so they are not tied to
 * that instance, and SetupNewGame replaces them. NPCs add their dialogue collections through
 * RegisterNPC, and UpdateNPCDialogues copies play counts onto them from another list. The overlay
 * fades run as coroutines on the instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using SaveableSystem;

public class Globals : MonoBehaviour
{

    private static Globals _instance;
    public PlayerMainController player;
    public SandPalette sandPalette;

    public DialogueEncyclopedia dialogueEncyclopedia;

    public TextBoxController textBoxController;

    public Image ScreenOverlay;

    public float ppu = 10.0f;

    [Header("Cutscene images game objects")]
    public CutsceneImageCollection cutsceneImages;

    private CameraManager cameraManager = new CameraManager();
    private Collider2D playerCollider;
    /// <summary>
    /// This stays null until the first RegisterNPC call, so NPCDialogues can return null.
    /// </summary>
    private List<DialogueCollection> npcDialogues = null;
    private GameObject debugPointer;
    /// <summary>
    /// Because the field is static, it does not depend on which Globals instance is found.
    /// SetupNewGame swaps it for a new object.
    /// </summary>
    static private VariableCollection variables = new VariableCollection();
    static private List<MagicMirrorControllerSaveStruct> magicMirrorsStates = new List<MagicMirrorControllerSaveStruct>();
    public static Globals instance()
    {
        // The lookup is cached. Unity's == null is also true for a destroyed component, so a
        // destroyed instance triggers a new search.
        if (_instance == null)
        {
            _instance = GameObject.FindWithTag("GameController").GetComponent<Globals>();
        }

        return _instance;
    }

    public static void SetupNewGame()
    {
        // These are new objects rather than cleared ones, so any caller that stored the old
        // reference keeps the old collection.
        variables = new VariableCollection();
        magicMirrorsStates = new List<MagicMirrorControllerSaveStruct>();

    }
    private void Start()
    {
        // PlayerCollider returns null until this Start has run.
        playerCollider = player.GetCollider();
        cameraManager.Init();
    }

    public static PlayerMainController Player {
        get {
            return instance().player;
        }
    }

    public static Collider2D PlayerCollider
    {
        get
        {
            return instance().playerCollider;
        }
    }

    

    public static SandPalette SandPalette {
        get {
            return instance().sandPalette;
        }
    }

    public static DialogueEncyclopedia DialogueEncyclopedia {
        get {
            return instance().dialogueEncyclopedia;
        }
    }
    
    public static List<DialogueCollection> NPCDialogues
    {
        get { return instance().npcDialogues; }
    }

    public static CameraManager CameraManager
    {
        get
        {
            return instance().cameraManager;
        }
    }

    internal static void UpdateNPCDialogues(List<Condition> list)
    {
        // Conditions are matched by StrDialogueId, and the first match in list is used. A
        // condition with no match keeps its count.
        if (NPCDialogues == null) return;
        for(int j = 0; j < NPCDialogues.Count; j++)
        {
            DialogueCollection collection = NPCDialogues[j];
            for (int i = 0; i < collection.conditions.Count; i++)
            {
                string key = collection.conditions[i].StrDialogueId;
                // Example: if list has an entry with id "intro" and count 3, every condition with
                // id "intro" in every collection gets count 3.
                Condition found = list.Where(val => val.StrDialogueId.Equals(key)).FirstOrDefault();

                if(found != null) collection.conditions[i].reproducedCount = found.reproducedCount;

            }
        }
    }
    

    public static TextBoxController TextBoxController
    {
        get
        {
            return instance().textBoxController;
        }
    }

    public static VariableCollection Variables
    {
        get
        {
            return variables;
        }
    }

    public static List<MagicMirrorControllerSaveStruct> MagicMirrorsStates {
        get
        {
            return magicMirrorsStates;
        }
        
        set
        {
            magicMirrorsStates = value;
        }

    }

    public static float PPU
    {
        get {
            return instance().ppu;
        }

    }

    public void RegisterNPC(DialogueCollection collection)
    {
        if(npcDialogues == null )
        {
            npcDialogues = new List<DialogueCollection>();
        }
        npcDialogues.Add(collection);

    }

    internal static void ChangeScreenOverlay(Color color, float time, float delay = 0f, System.Action callback = null)
    {
        // The coroutine runs on the instance, so it stops if that object is destroyed or disabled.
        instance().StartCoroutine(ChangeColorTo(instance().ScreenOverlay, color, time, delay, callback));
    }

    static IEnumerator ChangeColorTo(Image overlay, Color endColor, float time, float delay = 0, System.Action callback = null)
    {

        // The delay is waited out even when time is zero.
        yield return new WaitForSeconds(delay);

        // When time is about zero, the loop is skipped and the colour snaps straight to endColor.
        if (time > Mathf.Epsilon)
        {
            Color startColor = overlay.color;
            // Each frame t grows by deltaTime/time, and t*t eases the change in. Example: with
            // time 0.5 at 60 fps, t grows by about 0.033 a frame, so the fade takes about 30
            // frames, and at t = 0.5 the colour is 25% of the way there.
            for (float t = 0.0f; t < 1; t += Time.deltaTime / time)
            {
                Color result = Color.Lerp(startColor, endColor, t * t);
                overlay.color = result;
                yield return null;
            }
        }

        // The loop stops with t still below 1, so this line sets the exact end colour before the
        // callback runs.
        overlay.color = endColor;
        if (callback != null) callback();
    }

    internal static void SetScreenOverlayRaycastTarget(bool isTarget)
    {
        instance().ScreenOverlay.raycastTarget = isTarget;
    }

    internal static void ResetScreenOverlay()
    {
        // Fades to fully transparent black over 0.5 with no delay and no callback.
        instance().StartCoroutine(ChangeColorTo(instance().ScreenOverlay, new Color(0, 0, 0, 0), 0.5f));
    }

    internal void SetDebugPointer(Vector2 newPosition)
    {
        if(debugPointer == null)
        {
            // Found by tag once and then cached.
            debugPointer = GameObject.FindWithTag("Debug Pointer");
        }

        debugPointer.transform.position = newPosition;

    }
}
