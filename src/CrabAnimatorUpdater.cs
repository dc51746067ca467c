using UnityEngine;

/// <summary>
/// Please update the animator for the crab by using the function
/// "SetFloat(string id, float value)", wherein the id and values
/// are:
///     - Facing:     0, 1, 2, 3, 
///                   4, 5, 6, 7
///                     
///     - Expression: 0 = smile,    1 = angry,  2 = very angry, -1 = sad
///     - Jump:       0 = no jump,  1 = in air
/// </summary>
[ExecuteInEditMode]
public class CrabAnimatorUpdater : MonoBehaviour
{
    /// <summary>
    /// These values are sent to the animator's Facing float, so they must keep this order, one
    /// eighth turn apart.
    /// </summary>
    public enum FACING {
        DOWN        = 0,
        DOWN_RIGHT  = 1,
        RIGHT       = 2,
        UP_RIGHT    = 3,
        UP          = 4,
        UP_LEFT     = 5,
        LEFT        = 6,
        DOWN_LEFT   = 7,
    }

    public enum EXPRESSION
    {
        SAD = -1,
        SMILE = 0,
        ANGRY = 1,
        VERY_ANGRY = 2,
    }
    
    public FACING facing;
    public EXPRESSION expression;

    [Range(0,1)]
    public float jump;

    Animator anim;
    void Start()
    { 
        anim = GetComponent<Animator>();
    }

    void Update()
    {
        // This also runs in the editor, and if the object has no Animator nothing is sent.
        if (!anim) { return; }

        anim.SetFloat("Facing", (int)facing);
        anim.SetFloat("Expression", (int)expression);
        anim.SetFloat("Jump", jump);
    } 
}
