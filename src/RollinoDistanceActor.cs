using UnityEngine;

/// <summary>
/// Act reports a hit and makes the controller wet only while justGotHit is clear, and returns false
/// otherwise. The controller clears the flag one frame after a hit.
/// </summary>
public class RollinoDistanceActor : DistanceActor
{
    private RollinoController controller;

    internal bool justGotHit = false;

    protected override void Init()
    {
        base.Init();
        controller = GetComponent<RollinoController>();
    }



    public override bool Act()
    {
        if (!justGotHit)
        {
            justGotHit = true;
            controller.onHit();
            return true;
        }
        else
        {
            return false;
        }        
    }
}
