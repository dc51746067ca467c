/*
 * Spawns rings of wisps in timed waves from a spawn point. At most one wave fires per frame, and
 * spawning stops after the last wave.
 */
using UnityEngine;

public class SirBooWispSpawner : MonoBehaviour
{

    [System.Serializable]
    public struct WispWave
    { 
        public float time;
        public int number;
    }

    [SerializeField]
    private WispWave[] waves;
    [SerializeField]
    private SpiralMover willOWispPrefab;
    [SerializeField]
    private Transform spawnPoint;

    private float timer = 0;
    private int waveCounter = 0;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (waveCounter >= waves.Length) return;

        timer += Time.deltaTime;

        // The timer never resets, so each wave's time is measured from the first Update, and waves
        // must be listed in increasing time.
        if(timer >= waves[waveCounter].time)
        {
            for (int i = 0; i < waves[waveCounter].number; i++)
            {
                var wisp = Instantiate(willOWispPrefab, spawnPoint.position, Quaternion.identity);
                // Spaces the wisps evenly: with number 4 the offsets are 0, 90, 180 and 270.
                wisp.SetAngleOffset(360f * i / waves[waveCounter].number);
            }
            waveCounter++;
        }
    }
}
