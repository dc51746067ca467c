using UnityEngine;

public class EnemyLifeController : BasicLifeController, Resettable
{
    [SerializeField]
    private bool resetLifeOnCheckpointLoad = true;

    private float startLife;
    /// <summary>
    /// Records the life value the base Start leaves in current, so Reset can restore it.
    /// </summary>
    protected override void Start() {
        base.Start();
        startLife = current;
    }

    /// <summary>
    /// The flag decides whether a checkpoint load resets this enemy's life or only an explicit call
    /// does.
    /// </summary>
    public Resettable.WHEN WhenShouldReset()
    {
        if (resetLifeOnCheckpointLoad) {
            return Resettable.WHEN.ON_LOAD_FROM_CHECKPOINT;
        }
        return Resettable.WHEN.ONLY_MANUALLY;
    }
    public void Reset()
    {
        current = startLife;
        
        UpdateValues(current, total, true);
    }
}
