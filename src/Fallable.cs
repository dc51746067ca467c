/*
 * Lets an object drop into a hole and keeps that state across resets and saves. A hole calls
 * OnHoleTrigger, and if ShouldFall agrees, StartFall records the hole, turns off movement and
 * colliders, and notifies listeners. Turning off a mover calls OnFinishedMoving, which slides the
 * object onto the hole and shakes the camera. OnFinishedFinalMove then applies the after-fall
 * sorting, disables the remaining colliders unless a ColliderHole is set, and notifies listeners
 * again. Saves store the hole by position, and loading restores the fallen end state without the
 * slide.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

using Unity.Linq;

using UnityEngine;
using UnityEngine.Rendering;

using UnityToolbag;

using static NaughtyAttributes.ButtonAttribute;

public class Fallable : MonoBehaviour, Resettable, ISaveable, IVariableReferencer
{
    public List<Collider2D> collidersToDisable;
    public FallTrigger fallTrigger;
    public bool fadeOutWhileFalling = false;
    public bool fixedX;
    public bool fixedY;
    private bool falling = false;
    public bool log;
    [SortingLayer]
    public int sortingLayerAfterFall = -1;
    public int sortingOrderAfterFall;
    public bool ortogonalFall;
    public string FallTag = "Hole";
    public int shakeLevel = 3;
    private HashSet<IFallableListener> listeners = new HashSet<IFallableListener>();
    public Vector2 fallOffset = new Vector2(0, 0);

    public bool manageMask = true;

    [Header("Collider Split")]
    public ColliderHole colliderHole;
    public float colliderHoleOffset = 0;
    public float colliderHoleSize = 0;

    [Header("Variable Interactions")]
    public string turnVariableToTrue;

    [SerializeField]
    private Hole currentHole;
    [Header("Sound")]
    public AudioClip clipWhenFall;

    public void AddListener(IFallableListener listener)
    {
        if (listeners == null)
        {
            listeners = new HashSet<IFallableListener>();
        }
        listeners.Add(listener);
    }

    public void RemoveListener(IFallableListener listener)
    {
        listeners.Remove(listener);
    }

    private void OnStartFallingForAllListeners()
    {
        if (listeners == null) return;
        // Listeners must not add or remove listeners inside these callbacks, since the set is
        // being enumerated and a HashSet throws when changed during enumeration.
        foreach (IFallableListener listener in listeners)
        {
            listener.OnStartFalling();
        }
    }

    private void OnFinishedFallingForAllListeners()
    {
        if (listeners == null) return;
        foreach (IFallableListener listener in listeners)
        {
            listener.OnFinishedFalling();
        }
    }
    private void OnResettedForAllListeners()
    {
        if (listeners == null) return;
        foreach (IFallableListener listener in listeners)
        {
            listener.OnResetted();
        }
    }

    public Resettable.WHEN WhenShouldReset()
    {
        return Resettable.WHEN.ONLY_MANUALLY;
    }

    public void Reset()
    {
        // Also sets turnVariableToTrue back to false and re-enables the movers; position, alpha
        // and sorting are not restored here.
        ActivateColliders(true);
        OrderByYConstantly orderByY = GetComponent<OrderByYConstantly>();
        if (orderByY) orderByY.enabled = true;
        BoxCollider2D boxCollier = GetComponent<BoxCollider2D>();
        // Re-enabled because SetDeactivateColliders turns off this object's Collider2D, which may
        // be this BoxCollider2D.
        if (boxCollier) boxCollier.enabled = true;
        falling = false;
        if (currentHole)
        {
            SandTileController sandTileController = currentHole.GetComponent<SandTileController>();
            if (sandTileController) sandTileController.UpdateGridElement();
        }
        else Debug.Log("no  hole");
        currentHole = null;
        OnResettedForAllListeners();
    }

    public void OnHoleTrigger(Hole hole)
    {
        if (log) Debug.Log("woo");
        // After a fall starts, further hole triggers do nothing until Reset clears falling.
        if (falling) return; //Prevent troubles
        if (log) Debug.Log("notfalling");
        Bounds bounds = hole.Bounds();
        if (ShouldFall(bounds))
        {
            if (log) Debug.Log("shouldfall");
            Logger.Log("Falling: " + name);
            StartFall(hole.gameObject);
        }

    }

    public void StartFall(GameObject hole)
    {
        // Order matters: falling and currentHole must be set before ActivateColliders(false),
        // because disabling a mover calls OnFinishedMoving, which does nothing unless falling is
        // true and reads currentHole to choose the target.
        falling = true;
        currentHole = hole.GetComponent<Hole>();
        ActivateColliders(false);
        OnStartFallingForAllListeners();
        this.PlayOneShotSound(clipWhenFall);
    }

    private void ActivateColliders(bool value)
    {
        TileMovable tileMovable = GetComponent<TileMovable>();
        if (tileMovable != null)
        {
            tileMovable.enabled = value;
            if (!value) OnFinishedMoving();
        }

        PixelMovable pixelMovable = GetComponent<PixelMovable>();
        if (pixelMovable != null)
        {
            pixelMovable.enabled = value;
            if (!value) OnFinishedMoving();
        }

        foreach (Collider2D collider in collidersToDisable)
        {
            collider.enabled = value;
        }

        if (!value && colliderHole)
        {
            // The split waits 1.5 s, while the slide animations take 1 s in total.
            Utils.ExecuteDelayed(SplitColliderHole, this, 1.5f);
        }

        // The variable is true while the object has fallen and false after Reset.
        Globals.Variables.SetBool(turnVariableToTrue, !value);
    }

    private void SplitColliderHole()
    {
        // The hole position is this object's y relative to the ColliderHole, plus the offset: at y
        // 3 over a ColliderHole at y 1 with offset 0.5, it is 2.5.
        colliderHole.holePosition = (transform.position - colliderHole.transform.position).y + colliderHoleOffset;
        colliderHole.holeHeight = colliderHoleSize;
        colliderHole.UpdateHolePosition();
    }

    private void ChangeSortingOrder(int newLayer, int newOrder, bool disableOrderByY)
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = newOrder;
        // An invalid layer id leaves the current layer unchanged, and only the order changes.
        if (SortingLayer.IsValid(newLayer))
            spriteRenderer.sortingLayerID = newLayer;
        OrderByYConstantly orderByY = GetComponent<OrderByYConstantly>();
        if (orderByY)
        {
            if (orderByY.additionalRenderer != null)
                orderByY.additionalRenderer.sortingOrder = (newOrder - (int)orderByY.withOffset);

            if (disableOrderByY)
                orderByY.enabled = false; //Disabled to manage the layer manually
        }
    }

    internal void OnFinishedMoving()
    {
        if (falling)
        {
            Globals.Player.move.setPushing(false);
            Vector2 newPosition = transform.position;
            if (currentHole)
                newPosition = new Vector2(fixedX ? transform.position.x : currentHole.transform.position.x, fixedY ? transform.position.y : currentHole.transform.position.y);
            newPosition += fallOffset;
            Globals.CameraManager.Shake(1);
            if (ortogonalFall)
            {
                // An orthogonal fall goes sideways to the target x, then down to the target y,
                // half a second each, matching the 1 s of the straight move.
                Vector2 middle = new Vector2(newPosition.x, transform.position.y);
                Anims.Move(this, transform.position, middle, 0.5f,  false, () =>
                {
                    Anims.Move(this, transform.position, newPosition, 0.5f,  false, OnFinishedFinalMove);
                }
                );
            }
            else
                Anims.Move(this, transform.position, newPosition, 1f, false, OnFinishedFinalMove);

            if (fadeOutWhileFalling)
            {
                Anims.ChangeAlpha(this, GetComponent<SpriteRenderer>(), 1f, 0f, 1f, 0f, false, false);
            }
        }
    }



    private void OnFinishedFinalMove(bool shake)
    {
        // shake is false when restoring from a save, so loading a fallen object does not shake the
        // camera.
        if (shake) Globals.CameraManager.Shake(shakeLevel);
        ChangeSortingOrder(sortingLayerAfterFall, sortingOrderAfterFall, true);
        // With a ColliderHole set, this object's main collider and the hole's colliders are left
        // on.
        if (!colliderHole)
            SetDeactivateColliders();
        OnFinishedFallingForAllListeners();
    }

    private void OnFinishedFinalMove()
    {
        OnFinishedFinalMove(true);
    }

    private void SetDeactivateColliders()
    {
        // Requires a Collider2D on this object; the hole's own colliders are turned off as well.
        GetComponent<Collider2D>().enabled = false;
        foreach (Collider2D collider in collidersToDisable)
        {
            collider.enabled = false;
        }
        currentHole?.DeactivateColliders();
    }

    private bool ShouldFall(Bounds oBounds)
    {
        switch (fallTrigger)
        {
            case FallTrigger.WhenCenterInHole:
                // Depth is zeroed in both center and size, so only x and y decide containment.
                var depthlessBounds = new Bounds(Utils.SetZ(oBounds.center, 0), Utils.SetZ(oBounds.size, 0));
                Vector2 pos = Utils.SetZ(transform.position, 0);
                if (log) Debug.Log(depthlessBounds + " contains " + pos + " = " + depthlessBounds.Contains(pos));
                return depthlessBounds.Contains(pos);
            case FallTrigger.WhenCompletlyInHole:
                Bounds bounds = (GetComponent<Collider2D>().bounds);
                // Uses the object's half-height as a margin on all four sides: with extents.y 0.5
                // and the hole's top at 3, the object's top may reach 3.5.
                return BoundsInBounds(bounds, oBounds, bounds.extents);
            default:
                return false;
        }
    }

    /// <summary>
    /// Tests whether this collider's bounds lie inside oBounds with no margin; vOnly compares only
    /// the y edges and hOnly only the x edges.
    /// </summary>
    private bool CompletelyIn(Bounds oBounds, bool vOnly, bool hOnly)
    {
        Bounds bounds = (GetComponent<Collider2D>().bounds);

        return BoundsInBounds(bounds, oBounds, Vector2.zero, vOnly, hOnly);
    }

    /// <summary>
    /// The reverse test: oBounds must lie within this collider's bounds.
    /// </summary>
    private bool CompletelyEncapsulate(Bounds oBounds, bool vOnly, bool hOnly)
    {
        Bounds bounds = (GetComponent<Collider2D>().bounds);

        return BoundsInBounds(oBounds, bounds, Vector2.zero, vOnly, hOnly);
    }

    private bool BoundsInBounds(Bounds aBounds, Bounds bBounds, Vector2 offset, bool vOnly = false, bool hOnly = false)
    {
        // Only offset.y is read, and it widens bBounds by that amount on both axes.
        float positionDif = offset.y;
        bool maxVPass = hOnly || (aBounds.max.y <= bBounds.max.y + positionDif);
        bool minVPass = hOnly || (aBounds.min.y >= bBounds.min.y - positionDif);
        bool maxHPass = vOnly || (aBounds.max.x <= bBounds.max.x + positionDif);
        bool minHPass = vOnly || (aBounds.min.x >= bBounds.min.x - positionDif);
        return maxVPass && minVPass && maxHPass && minHPass;
    }

    public void LoadFromObject(object obj, string saveFileVersion)
    {
        SaveableSystem.FallableSaveStruct saveObj = SaveLoadComponents.CastLoadedObjectTo<SaveableSystem.FallableSaveStruct>(obj);
        if (gameObject.name.Equals("Rock X")) Utils.LogVars("Rock X", saveObj.isHoleAssigned, currentHole != null, fadeOutWhileFalling);
        // The hole is found again by its saved x and y, since only its position is stored; if none
        // matches, the object is not put in the fallen state.
        if (saveObj.isHoleAssigned)
        {
            currentHole = HoleAndFallableLoadSupport.FindHoleByPosition(saveObj.holeXPosition, saveObj.holeYPosition);
            if (currentHole != null)
            {
                // Sets the fallen end state at once: restored transform, an immediate hole split
                // instead of the 1.5 s delay, and the final-move handling without shake.
                falling = true;
                saveObj.transformSaveData.LoadIntoTransform(this.transform);
                if (colliderHole != null)
                {
                    SplitColliderHole();
                }
                if (fadeOutWhileFalling)
                {
                    Anims.ChangeAlpha(this, GetComponent<SpriteRenderer>(), 1f, 0f, 0f, 0f, false, false);
                }
                OnFinishedFinalMove(false);
            }
        }

        // Runs after OnFinishedFinalMove, so the saved sorting replaces the after-fall values.
        ChangeSortingOrder(saveObj.sortingLayer, saveObj.sortingOrder, !saveObj.orderByYEnabled);
        GetComponent<TileMovable>()?.SetEnabledThisAndCollider(saveObj.tileMoveableEnabled);
    }

    public object GetSaveStructObject()
    {
        SaveableSystem.FallableSaveStruct saveObj = new SaveableSystem.FallableSaveStruct();
        if (gameObject.name.Equals("Rock X")) Utils.LogVars("Rock X Save:", currentHole != null, fadeOutWhileFalling);
        // The hole is saved by position so that FindHoleByPosition can match it on load, together
        // with this object's transform.
        if (currentHole != null)
        {
            saveObj.isHoleAssigned = true;
            saveObj.holeXPosition = currentHole.transform.position.x;
            saveObj.holeYPosition = currentHole.transform.position.y;
            saveObj.transformSaveData = new SaveableSystem.TransformSaveStruct();
            saveObj.transformSaveData.SetFromTransform(this.transform);
        }

        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        saveObj.sortingLayer = spriteRenderer.sortingLayerID;
        saveObj.sortingOrder = spriteRenderer.sortingOrder;
        // Missing components are saved as disabled.
        saveObj.orderByYEnabled = GetComponent<OrderByYConstantly>()?.enabled ?? false;
        TileMovable tileMovable = GetComponent<TileMovable>();
        saveObj.tileMoveableEnabled = tileMovable ? tileMovable.enabled : false;

        return saveObj;
    }

    public Type GetSaveStructType()
    {
        return typeof(SaveableSystem.FallableSaveStruct);
    }
    public MonoBehaviour GetComponentReference()
    {
        return this;
    }

    public List<VariableReference> GetVariableReferences()
    {
        List<VariableReference> references = new List<VariableReference>();
        // Lists turnVariableToTrue for the variables visualizer.
        VariablesVisualizer.AddPlainVariableToList(references, this.turnVariableToTrue, this);
        return references;
    }
}
