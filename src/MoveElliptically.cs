using System;
using UnityEngine;

/// <summary>
/// Moves the object on an elliptical path around a center point.
/// Can be attached to a child object to create orbiting movement.
/// </summary>
public class MoveElliptically : MonoBehaviour, ISaveable {
    public Vector2 size;
    public Vector2 center;

    [Tooltip("It should be set to true if the center should be considered an offset of the actual gameObject local position.")]
    public bool centerIsOffset;
    
    [Header("Copy ´t´")] // so that more objects can be on the exact same spot.
    public MoveElliptically followee;
    
    public float speed = 1f;
    public float offset;
    
    private Vector3 anchor; // The initial local position when the object awakes.
    
    private float t;
    
    // Sets the initial position point.
    private void Awake() {
        anchor = transform.localPosition;
    }

    private void Update() {
        if(followee) {
            // Offset is a fraction of a full turn, so 0.25 puts this object a quarter turn (π/2
            // radians) ahead of the followee; speed is ignored while following.
            t = followee.GetT() + offset * Mathf.PI * 2;
        } else {
            t += speed * Time.deltaTime;
        }
       
        
        var  x = center.x + size.x * Mathf.Cos(t);
        var y = center.y + size.y * Mathf.Sin(t);
        if (centerIsOffset) {
            x += anchor.x;
            y += anchor.y;
        }

        // Converting the Vector2 to a 3D position sets local z to 0 every frame.
        transform.localPosition = new Vector2(x, y);
    }

    private float GetT() {
        return t;
    }


    private void OnDrawGizmosSelected() {
        if (centerIsOffset) {
            
            DrawGizmo.Ellipisis(center + transform.position.AsV2(), size.x, size.y);
        } else {
            // Subtracting localPosition from the world position gives the parent's origin only
            // when the parent is unrotated and unscaled.
            DrawGizmo.Ellipisis(center + transform.position.AsV2() - transform.localPosition.AsV2(),
                size.x, size.y);
        }
    }

    public void LoadFromObject(object obj, string saveFileVersion) {
        var data = SaveLoadComponents
            .CastLoadedObjectTo<SaveableSystem.MoveEllipticallySaveStruct>(obj);

        enabled = data.componentEnabled;
        // With a followee set, the next Update replaces this restored value.
        t = data.time;
    }

    public object GetSaveStructObject() {
        return new SaveableSystem.MoveEllipticallySaveStruct {
            componentEnabled = enabled,
            time = t
        };
    }

    public Type GetSaveStructType() {
        return typeof(SaveableSystem.MoveEllipticallySaveStruct);
    }

    public MonoBehaviour GetComponentReference() {
        return this;
    }
}
