/*
 * A talker whose Init replaces the base Click action type with Spin.
 */
using UnityEngine;

public class SpinTalkerActor : TalkerActor
{
    protected override void Init()
    {
        base.Init();
        ActionType = ActionType.Spin;
    }
}
