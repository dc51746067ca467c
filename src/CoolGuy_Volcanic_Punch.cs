/*
 * A punch state that uses the arm on the player's side of midPoint: over punchDuration it scales
 * that punch collider's y from 0 to 1 and stretches both arm pivots from minStretch to maxStretch.
 * Damage is enabled at the start and switched off near the end of the motion.
 */
using UnityEngine;

public class CoolGuy_Volcanic_Punch : CoolGuyVolcanicState
{
    [Header("Punch")]
    public Transform midPoint;
    public Collider2D punchColliderLeft;
    public Collider2D punchColliderRight;
    public float punchDuration= 0.3f;

    [Header("Arms")]
    public float maxStretch= 0.5f;
    public GameObject armPivotLeft;
    public GameObject armPivotRight;
    public float minStretch;

    [Header("After Punch")]
    public Sprite restSprite;

    private bool isRightPunch;

    public Collider2D GetPunchCollider()
    {
        return isRightPunch ? punchColliderRight : punchColliderLeft;
    }
    
    public DamageOnTrigger GetDamageOnTrigger()
    {
        return GetPunchCollider().GetComponent<DamageOnTrigger>();
    }
    
    public override void StateStart()
    {
        base.StateStart();

        // A player exactly at midPoint's x counts as a left punch.
        isRightPunch= Globals.Player.transform.position.x>midPoint.position.x;
        GetDamageOnTrigger().triggerMe= true;

        
        StartCoroutine(Anims.Lerp(0, 1, punchDuration, false, t => {
            GetPunchCollider().transform.localScale = new Vector3(1, t, 1);
            ScaleArm(armPivotRight, t);
            ScaleArm(armPivotLeft, t);
            // Damage stops once t reaches 0.95, before the collider is fully extended.
            if (t >= 0.95f)
                GetDamageOnTrigger().triggerMe = false;
        }));
        
        void ScaleArm(GameObject armPivot, float t)
        {
            Vector3 armScale= armPivot.transform.localScale;
            float newStretch = Mathf.Lerp(minStretch, maxStretch, t);
            armPivot.transform.localScale = new Vector3(newStretch, armScale.y, armScale.z);
        }
    }

    public override void StateEnd()
    {
        base.StateEnd();
        // The collider is flattened after base.StateEnd, and isRightPunch still points at the
        // punch just used.
        GetPunchCollider().transform.localScale = new Vector3(1, 0, 1);
    }
}
