/// <summary>
/// Contract for objects that report through WHEN when their Reset should run.
/// </summary>
public interface Resettable {
	public enum WHEN {
		ONLY_MANUALLY,
		ON_LOAD_FROM_CHECKPOINT
	}
    WHEN WhenShouldReset();
    void Reset();
}
