/*
 * On Awake, stores itself in SceneAwaker's checkpoint table at its index. When the player enters,
 * it saves that index and the player's layer as the current checkpoint.
 */
using UnityEngine;

public class CheckpointArea : MonoBehaviour {

    [SerializeField] private int _index;
    [SerializeField] private SpawnPoint _spawnPoint;

    public SpawnPoint spawnPoint {
        get { return _spawnPoint; }
    }

    private void Awake() {
        // Two areas with the same index overwrite each other; the last Awake wins.
        SceneAwaker.instance.checkpoints[_index] = this;
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (!other.CompareTag("Player")) {
            return;
        }
        Debug.LogWarning("SET CHECKPOINT ID " + _index);
        SaveSystem.instance.SetCheckpoint(_index, Globals.Player.GetPlayerLayer());
    }
}
