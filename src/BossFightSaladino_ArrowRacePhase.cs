/*
 * Runs the arrow race phases. Each entry point pairs spawn and arrival points into waves and calls
 * StartArrowRace, which stores the waves, the repetitions and the wave wait, then jumps the boss
 * to its spot. On landing, the controller's primary repeater is set to fire ShootCurrentArrowWave
 * and end with OnPhaseEnded, and a delayed call unlocks it. Each wave fades its arrows in, shoots
 * them over one second and fades them out at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BossFightSaladino_ArrowRacePhase : MonoBehaviour
{
    [Header("Any Arrow Race")]
    public BossFightSaladinoController controller;
    public GameObject Arrow;
    public int Repetitions = 5;
    public float WaitForWave = 1f;
    public float WaitForSuperArrowWave = 1f;
    public AudioClip ChargeClip;
    public AudioClip ShootClip;

    [Header("Vertical Arrow Race")]
    public Transform SaladinoVerticalSpawnPoint;
    public List<Transform> TopArrowsSpawnPoints;
    public List<Transform> TopArrowsArrivalPoints;
    public List<Transform> BottomArrowsSpawnPoints;
    public List<Transform> BottomArrowsArrivalPoints;

    [Header("Horizontal Arrow Race")]
    public Transform SaladinoHorizontalSpawnPoint;
    public List<Transform> LeftArrowsSpawnPoints;
    public List<Transform> LeftArrowsArrivalPoints;
    public List<Transform> RightArrowsSpawnPoints;
    public List<Transform> RightArrowsArrivalPoints;

    private List<ArrowRaceWave> currentArrowWaveList;
    private int currentArrowWave;
    private int currentRepetitions_ArrowRace;
    private float currentWaitForWave_ArrowRace;

    public void StartVerticalArrowRace()
    {
        if (controller.isDefeated()) return;

        StartArrowRace(SaladinoVerticalSpawnPoint, Repetitions, new ArrowRaceWave(TopArrowsSpawnPoints, TopArrowsArrivalPoints), new ArrowRaceWave(BottomArrowsSpawnPoints, BottomArrowsArrivalPoints));
    }

    public void StartHorizontalArrowRace()
    {
        if (controller.isDefeated()) return;

        StartArrowRace(SaladinoHorizontalSpawnPoint, Repetitions, new ArrowRaceWave(LeftArrowsSpawnPoints, LeftArrowsArrivalPoints), new ArrowRaceWave(RightArrowsSpawnPoints, RightArrowsArrivalPoints));
    }

    public void StartSuperArrowRace()
    {
        if (controller.isDefeated()) return;

        StartArrowRace(SaladinoHorizontalSpawnPoint, Repetitions,
            new ArrowRaceWave(LeftArrowsSpawnPoints, LeftArrowsArrivalPoints),
            new ArrowRaceWave(BottomArrowsSpawnPoints, BottomArrowsArrivalPoints),
            new ArrowRaceWave(RightArrowsSpawnPoints, RightArrowsArrivalPoints),
            new ArrowRaceWave(TopArrowsSpawnPoints, TopArrowsArrivalPoints)
        );
    }

    public void StartArrowRace(Transform saladinoPosition, int repetitions, params ArrowRaceWave[] list)
    {
        if (controller.isDefeated()) return;

        controller.collider.isTrigger = true;

        currentArrowWaveList = new List<ArrowRaceWave>(list);
        currentRepetitions_ArrowRace = repetitions;
        // The wait is fixed here, so a race started while berserk uses WaitForSuperArrowWave for
        // all of its waves.
        currentWaitForWave_ArrowRace = controller.isBerserk ? WaitForSuperArrowWave : WaitForWave;
        controller.Jump(saladinoPosition, OnJumpedForArrowRace);
    }
    public void OnJumpedForArrowRace()
    {
        if (controller.isDefeated()) return;

        controller.PlayAttackSound();
        controller.collider.isTrigger = false;

        UnityEvent onRepeat = new UnityEvent();
        onRepeat.AddListener(ShootCurrentArrowWave);
        // For example, Repetitions 5 and a wait of 1 give GenerateWaits(1, 4).
        controller.repeater.Setup(onRepeat, false, Repeater.GenerateWaits(currentWaitForWave_ArrowRace, currentRepetitions_ArrowRace - 1));
        controller.repeater.SetCallback(controller.OnPhaseEnded);
        Utils.ExecuteDelayed(controller.EnableRepeater, this, 1);
    }

    private void ShootCurrentArrowWave()
    {
        if (controller.isDefeated()) return;
        // Only Reset sets currentArrowWave back to 0, so wave order carries across races. For
        // example, four super waves with 5 repetitions fire Left, Bottom, Right, Top, Left, and
        // the next super race starts at Bottom.
        ArrowRaceWave wave = currentArrowWaveList[currentArrowWave % currentArrowWaveList.Count];
        currentArrowWave++;
        controller.Play(ChargeClip);

        // Spawn and arrival points are paired by index, so finals needs at least as many entries
        // as starts. Only the first arrow plays the shoot sound, so each wave sounds once.
        for (int i = 0; i < wave.starts.Count; i++)
        {
            Vector2 start = wave.starts[i];
            Vector2 final = wave.finals[i];

            float degrees = Utils.DegreesBetween(start, final, -180);

            GameObject arrow = controller.FadeIntoExistance(Arrow, start, 1, 0.2f, degrees);
            controller.AddToSpawn(arrow);
            StartCoroutine(controller.ShootSingleArrow(arrow, final, 1f, 0.5f, i == 0, controller.FadeArrow));
        }
    }

    public void Reset()
    {
        currentArrowWaveList = null;
        currentArrowWave = 0;
    }
}

/// <summary>
/// Stores positions as Vector2 values read when the wave is built, so later moves of the point
/// transforms don't change a stored wave.
/// </summary>
public class ArrowRaceWave
{
    public List<Vector2> starts;
    public List<Vector2> finals;

    public ArrowRaceWave(List<Transform> starts, List<Transform> finals)
    {
        this.starts = starts.toListOfVector2();
        this.finals = finals.toListOfVector2();
    }
}
