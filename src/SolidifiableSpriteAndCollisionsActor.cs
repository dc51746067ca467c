/*
 * Solidifiable actor that fades a solid sprite in with progress, makes it opaque on Solidify and
 * fades it out on Desolidify. It switches two ColliderInfo sets between their solid and liquid
 * states. Subclasses can override ColliderChangeCondition to skip the switch when solidifying, but
 * desolidifying always switches.
 */
using UnityEngine;

public class SolidifiableSpriteAndCollisionsActor : SolidifiableActor
{
    [Header("Renderers")]
    public SpriteRenderer solidRenderer;

    [Header("Colliders")]
    public ColliderInfo collidersWhenSolid;
    public ColliderInfo collidersWhenLiquid;

    
    private Anims.Colorable solidColorable;

    protected override void Init()
    {
        base.Init();
        solidColorable = new Anims.Colorable(solidRenderer);
    }

    public virtual bool ColliderChangeCondition()
    {
        return true;
    }

    public override void Solidification(float t)
    {
        solidColorable.alpha = t;
    }

    public void ChangeColliders(bool isSolid)
    {
        ChangeColliders(collidersWhenSolid, isSolid, true);
        ChangeColliders(collidersWhenLiquid, isSolid, false);
    }
    public void ChangeColliders(ColliderInfo info, bool isObjSolid, bool isSolidInfo)
    {
        foreach (var item in info.colliders)
        {
            // The set that matches the current state gets info.value; the other set gets the
            // inverse only when revert is set, and is otherwise left alone. For example, when
            // solid, a liquid set with value true and revert on becomes disabled.
            if(isObjSolid == isSolidInfo)
                item.enabled = info.value;
            else if(info.revert)
                item.enabled = !info.value;
        }
        
    }

    public override void Solidify()
    {
        #region Sprite
            solidColorable.alpha = 1;
        #endregion

        #region Colliders
            if(ColliderChangeCondition())
                ChangeColliders(true);
        #endregion
    }
    public override void Desolidify()
    {
        #region Sprite
            Anims.ChangeAlpha(this, solidRenderer, 1,0, 0.2f);
        #endregion

        #region Colliders
            ChangeColliders(false);
        #endregion
    }
    
}
