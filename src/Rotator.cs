using System.Collections;
using UnityEngine;

/// <summary>
/// Spins its transform about z at degreesPerSecond while isRotating is set.
/// </summary>
public class Rotator : MonoBehaviour
{
    public float degreesPerSecond = 90;
    public bool isRotating = true;

    private Coroutine snapping;

    private void Update()
    {
        if (isRotating)
        {
            transform.Rotate(0, 0, degreesPerSecond * Time.deltaTime);
        }
    }

    /// <summary>
    /// Stops rotating at the nearest multiple of multipleDegrees: turned there at the rotation
    /// speed when smooth, snapped there at once otherwise. Setting isRotating again takes over.
    /// </summary>
    public void PauseNearestMultiple(float multipleDegrees, bool smooth)
    {
        isRotating = false;
        if (snapping != null)
        {
            StopCoroutine(snapping);
            snapping = null;
        }
        float z = transform.localEulerAngles.z;
        float target = Mathf.Round(z / multipleDegrees) * multipleDegrees;
        if (smooth && degreesPerSecond != 0 && gameObject.activeInHierarchy)
        {
            snapping = StartCoroutine(TurnTo(z, target));
        }
        else
        {
            SetZ(target);
        }
    }

    private IEnumerator TurnTo(float from, float to)
    {
        float step = Mathf.Abs(degreesPerSecond);
        float z = from;
        while (!isRotating && z != to)
        {
            z = Mathf.MoveTowards(z, to, step * Time.deltaTime);
            SetZ(z);
            yield return null;
        }
        snapping = null;
    }

    private void SetZ(float z)
    {
        Vector3 angles = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(angles.x, angles.y, z);
    }
}
