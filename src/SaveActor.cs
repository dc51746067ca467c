/*
 * Save point. Acting while the player is standing refills life, saves, shows the save icon from
 * 0.5 to 1.5 seconds and sits the player at sitPoint. Acting while the player is seated stands
 * them up. isSaving refuses new saves until the icon hides.
 */
using UnityEngine;

public class SaveActor : DistanceActor
{
    [Header("Save Actor")]
    public Vector2 sitPoint = new Vector2(-0.9f, -2.2f);
    public Vector2 standUpPoint = new Vector2(-1, -1);
    public bool isFlipped = false;
    private bool isSaving =false;

    protected override void Init()
    {
        base.Init();
        ActionType = ActionType.Click;
    }

    public override bool Act()
    {
        // Act is refused, returning false, during the save window, during a sit animation and in
        // magic mirror mode.
        if(isSaving)
            return false;

        PlayerSitController sit = Globals.Player.sit;
        PlayerLifeController life = Globals.Player.life;

        if(sit.IsAnimating)
            return false;

        if(Globals.Player.IsMagicMirrorMode)
            return false;

        if (!sit.isSit)
        {
            isSaving = true;
            // Fills life before saving so the saved game pairs with a full refill.
            life.Refill(99); // Safety
            SaveSystem.instance.Save();
            Utils.ExecuteDelayed(()=>SceneUI.instance().ShowSaveIcon(true), this, 0.5f);
            Utils.ExecuteDelayed(()=>{SceneUI.instance().ShowSaveIcon(false); isSaving = false;} , this, 1.5f);

            sit.Sit(GetSitPoint(), isFlipped);
        }
        else
        {
            sit.StandUp(standUpPoint);
        }
        return true;
    }


    private Vector2 GetSitPoint()
    {
        // sitPoint is relative to the actor; at (10, 5) the default gives (9.1, 2.8).
        return transform.position + new Vector3(sitPoint.x, sitPoint.y);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        DrawGizmo.Circle(GetSitPoint(), 0.2f);
        // The gizmo draws standUpPoint as an offset from the sit point.
        DrawGizmo.Circle(GetSitPoint()+standUpPoint, 0.2f);
    }
}
