using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>J24: ticks run each frame and stop while TickUpdate.pause is set.</summary>
public class TickTests : GameTest
{
    [Fact]
    public void RepeaterFiresOnItsWaitsAndHoldsWhilePaused()
    {
        int fired = 0;
        var repeater = new GameObject("Repeater").AddComponent<Repeater>();
        var action = new UnityEvent();
        action.AddListener(() => fired++);
        repeater.Setup(action, true, 0.5f);
        repeater.locked = false;

        EngineLoop.Run(1.05f, 0.05f);
        Assert.Equal(2, fired);

        TickUpdate.pause = true;
        EngineLoop.Run(2f, 0.05f);
        Assert.Equal(2, fired);

        TickUpdate.pause = false;
        EngineLoop.Run(0.5f, 0.05f);
        Assert.Equal(3, fired);
    }
}
