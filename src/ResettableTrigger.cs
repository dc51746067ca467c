/// <summary>
/// Reports its reset timing as a Resettable.WHEN value, as Resettable does, and exposes Reset.
/// </summary>
public interface ResettableTrigger
{
    public Resettable.WHEN WhenShouldTriggerReset();

    public void Reset();
}
