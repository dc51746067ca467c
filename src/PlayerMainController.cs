/*
 * Gathers the player's sibling controllers and its rendering, physics and animation components in
 * Awake, so other code reaches them through one object. It owns the mode flags: dialogue mode
 * pauses TickUpdate and freezes movement and turning, cutscene mode wraps dialogue mode and also
 * interrupts spinning, and magic mirror mode counts as a cutscene for IsCutsceneMode. Layer
 * helpers map an integer layer to matching sorting-layer and physics-layer names. Facing checks
 * cast a ray from the collider center along the move controller's last direction against target
 * colliders.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMainController : MonoBehaviour
{
    bool canSpeak = true;

    /// <summary>
    /// Either flag stops the FixedUpdate work of the move and mana controllers; only isDead makes
    /// mana drain away.
    /// </summary>
    internal bool isDead;
    internal bool isFaint;

    /// <summary>
    /// Filled by GetComponent in Awake, so any of these can be null if the component is absent;
    /// SetDialogueMode checks grid for that before using it.
    /// </summary>
    internal PlayerLifeController life;
    internal PlayerMoveController move;
    internal PlayerManaController mana;
    internal PlayerSitController sit;
    internal PlayerGridMoveController grid;
    internal PlayerClickController click;

    internal Rigidbody2D body;
    internal Animator animator;
    internal SpriteRenderer renderer;
    internal SpriteRenderer shadowRenderer;
    internal Collider2D collider;

    internal Jumper jumper;

    /// <summary>
    /// Set directly here but also by SetCutsceneMode, which additionally toggles dialogue mode;
    /// ManaUpdate reads this field rather than IsCutsceneMode.
    /// </summary>
    public bool isCutsceneMode;
    private bool isMagicMirrorMode;

    public bool IsMagicMirrorMode => isMagicMirrorMode;

    int playerLayer;
    /// <summary>
    /// Remembers the latest dialogue request so the delayed spin re-enable in SetDialogueMode does
    /// nothing if dialogue started again within its 0.5 s wait.
    /// </summary>
    bool askedToSetDialogueMode;

    /// <summary>
    /// For _layer = 1 both renderers sort in "Units (1)" and the GameObject moves to the physics
    /// layer "Player (1)".
    /// </summary>
    public void SetPlayerLayer(int _layer)
    {
        playerLayer = _layer;
        string layerName = "Units (" + _layer.ToString() + ")";
        string playerLayerName = "Player (" + _layer.ToString() + ")";
        Debug.Log("Setting Player Layer to = " + layerName);
        renderer.sortingLayerName = layerName;
        shadowRenderer.sortingLayerName = layerName;
        gameObject.layer = LayerMask.NameToLayer(playerLayerName);
    }

    /// <summary>
    /// Reapplies the stored layer's names before returning, so reading the layer also resyncs both
    /// renderers and the physics layer.
    /// </summary>
    public int GetPlayerLayer()
    {
        SetPlayerLayer(playerLayer);
        return playerLayer;
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        renderer = GetComponent<SpriteRenderer>();
        collider = GetComponent<Collider2D>();
        body = GetComponent<Rigidbody2D>();
        mana = GetComponent<PlayerManaController>();
        life = GetComponent<PlayerLifeController>();
        move = GetComponent<PlayerMoveController>();
        sit = GetComponent<PlayerSitController>();
        grid = GetComponent<PlayerGridMoveController>();
        click = GetComponent<PlayerClickController>();
        // Uses the helper below because GetComponentInChildren also searches the root, where the
        // main SpriteRenderer lives; the jumper lookup on the next line does include the root.
        shadowRenderer = this.GetComponentOnlyInChildren<SpriteRenderer>();
        jumper = GetComponentInChildren<Jumper>();
    }

    public T GetComponentOnlyInChildren<T>() where T : Component
    {
        // GetComponentsInChildren also returns the root's own components, hence the filter; the
        // first child match in that order wins, and null comes back when only the root has one.
        T[] components = GetComponentsInChildren<T>();

        foreach (var component in components)
        {
            // Skip the component if it's on the root GameObject
            if (component.gameObject != gameObject)
            {
                return component;
            }
        }

        return null;
    }

    /// <summary>
    /// Only -1, 0 and 1 map to numbered layer names; any other value is compared against the plain
    /// "Player" layer.
    /// </summary>
    internal bool OnLayer(int layer)
    {
        int layerInt = 0;
        switch (layer)
        {
            case -1:
                layerInt = LayerMask.NameToLayer("Player (-1)");
                break;
            case 0:
                layerInt = LayerMask.NameToLayer("Player (0)");
                break;
            case 1:
                layerInt = LayerMask.NameToLayer("Player (1)");
                break;
            default:
                layerInt = LayerMask.NameToLayer("Player");
                break;
        }
        return layerInt == gameObject.layer;
    }

    internal bool CanOpenMagicMirrorOrPauseMenu()
    {
        // Blocked when health is zero or below, during a cutscene or magic mirror mode, or while
        // sitting.
        if (life.current <= 0 || IsCutsceneMode() || sit.isSit)
        {
            return false;
        }
        return true;
    }
    internal bool isLookingAt(GameObject obj, Collider2D collider, bool checkIfPlayerIsLookingTowardCenter = false)
    {
        return isLookingAt(obj, new List<Collider2D>() { collider }, checkIfPlayerIsLookingTowardCenter);
    }
    internal bool isLookingAt(GameObject actor, List<Collider2D> colliders, bool checkIfPlayerIsLookingTowardCenter = false)
    {
        // The ray starts at the collider center with z copied from the target, because
        // Bounds.IntersectRay is a 3D test and the bounds must lie in the ray's plane.
        Vector3 origin = collider.bounds.center;
        origin.z = actor.transform.position.z;

        var ray = new Ray(origin, move.GetDirection());
        // Optional rejection of targets behind the player: facing (1,0) with the target 2 units to
        // the left gives a dot product of -2, so the result is false before any ray test.
        if (checkIfPlayerIsLookingTowardCenter && Vector2.Dot(move.GetDirection(), actor.transform.position - origin) < 0)
        {
            return false;
        }
        foreach (Collider2D collider in colliders)
        {
            // Null or disabled colliders are skipped; an empty list, or no hit, yields false.
            if (collider != null && collider.enabled)
            {
                if (collider.bounds.IntersectRay(ray))
                {
                    return true;
                }
            }
        }
        return false;
    }
    internal bool isLookingAt(DistanceActor actor)
    {
        return isLookingAt(actor.gameObject, actor.additionalColliders);
    }
    internal Collider2D GetCollider()
    {
        // Falls back to a fresh lookup when the cached reference is missing, such as before Awake
        // has run.
        return collider != null ? collider : GetComponent<Collider2D>();
    }

    internal bool isDeadOrFaint()
    {
        return isDead || isFaint;
    }

    /// <summary>
    /// Entering freezes ticking, movement and turning, forces the Idle animation and blocks
    /// spinning at once; leaving restores movement immediately but spinning only after 0.5 s.
    /// </summary>
    internal void SetDialogueMode(bool dialoguing)
    {
        TickUpdate.pause = dialoguing;
        move.AllowMovement = !dialoguing;
        move.AllowTurning = !dialoguing;
        if (dialoguing)
        {
            askedToSetDialogueMode = true;
            move.SetIdle(true);
            mana.SetCanSpin(false);
        }
        else
        {
            askedToSetDialogueMode = false;
            Utils.ExecuteDelayed(() =>
            {
                if (!askedToSetDialogueMode)
                {
                    mana.SetCanSpin(true);
                }
            }, this, 0.5f);
        }
        // Runs last so it overrides AllowMovement: free movement stays off while grid movement is
        // active, and the grid controller is disabled during dialogue.
        if (grid)
        {
            move.AllowMovement = !dialoguing && !grid.isGridMovement;
            grid.enabled = !dialoguing;
        }
    }

    internal void SetCutsceneMode(bool value)
    {
        // On entry InterruptSpinning also schedules spinning to be allowed again after 0.5 s, yet
        // mana stays idle because ManaUpdate does nothing while isCutsceneMode is set.
        SetDialogueMode(value);
        isCutsceneMode = value;
        if(value)
        {
            mana?.InterruptSpinning();
        }
    }
    internal void SetMagicMirrorMode(bool value)
    {
        // Leaving the mirror during a cutscene does not end the cutscene's dialogue freeze; the
        // mirror flag is updated in every case.
        if(!isCutsceneMode)
        {
            SetDialogueMode(value);
        }
        isMagicMirrorMode = value; 
    }

    public bool IsCutsceneMode()
    {
        return isCutsceneMode || isMagicMirrorMode;
    }
    public bool CanSpeak()
    {
        return canSpeak;
    }
    public void SetCanSpeak(bool value)
    {
        canSpeak = value;
    }
    public float Distance(Vector2 to)
    {
        // Measured in the XY plane only; the Transform overload passes a position whose z is
        // dropped by the Vector2 conversion.
        return Vector2.Distance(transform.position.AsV2(), to);
    }
    public float Distance(Transform to)
    {
        return Distance(to.position);
    }

    public void TryToOpenPauseMenu()
    {
        // Also refused while a text box is running a dialogue trigger.
        if(!CanOpenMagicMirrorOrPauseMenu() || Globals.TextBoxController.actualDialogueTrigger != null)
        {
            return;
        }
        // Cutscene mode already pauses TickUpdate through SetDialogueMode; the pause is set again
        // here before the menu opens.
        SetCutsceneMode( true);
        TickUpdate.pause = true;
        SceneUI.instance().OpenPauseMenu();
    }
}
