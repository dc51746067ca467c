/*
 * Moves the object along a spiral around the local position it has at Start. Each frame the angle
 * grows by an angular speed in degrees per second, and the distance from that origin grows by a
 * radial speed. Both speeds change by their accelerations, and clockwise mode negates the angle.
 * The starting angle comes from the angle offset, which a caller may set through SetAngleOffset
 * before Start.
 */
using UnityEngine;

public class SpiralMover : MonoBehaviour
{
    [SerializeField]
    private bool _clockwise = true;
    [SerializeField]
    private float _angleOffset = 0f;
    [SerializeField]
    private float _angularSpeed = 40;
    [SerializeField]
    private float _angularAcceleration = 0f;
    [SerializeField]
    private float _radiusSpeed = 2;
    [SerializeField]
    private float _radiusAcceleration = 0f;

    [SerializeField]
    private Vector3 origin;
    [SerializeField]
    private float angle;
    [SerializeField]
    private float distance;

    private bool offsetInitialized = false;

    public void Init(float angleOffset, float angularSpeed, float radiusSpeed, float angularAcceleration, float radiusAcceleration)
    {
        _angleOffset = angleOffset;
        _angularSpeed = angularSpeed;
        _radiusSpeed = radiusSpeed;
        _angularAcceleration = angularAcceleration;
        _radiusAcceleration = radiusAcceleration;
    }

    public void SetAngleOffset(float angleOffset)
    {
        // The first call sets the angle outright. Later calls shift the running angle by the
        // change in offset, e.g. going from 30 to 45 adds 15 degrees and keeps the rotation
        // already made.
        if (offsetInitialized == false)
        {
            _angleOffset = angleOffset;
            angle = _angleOffset * Mathf.Deg2Rad;

            offsetInitialized = true;
        } 
        else if (Mathf.Abs(_angleOffset - angleOffset) > Mathf.Epsilon)
        {
            float difference = angleOffset - _angleOffset;

            angle += difference * Mathf.Deg2Rad;

            _angleOffset = angleOffset;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        origin = transform.localPosition;

        // Skipped when SetAngleOffset has already run, so an offset given before Start is not
        // overwritten.
        if (offsetInitialized == false)
        {
            angle = _angleOffset * Mathf.Deg2Rad;

            offsetInitialized = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        _angularSpeed += _angularAcceleration * Time.deltaTime;
        _radiusSpeed += _radiusAcceleration * Time.deltaTime;

        angle += _angularSpeed * Mathf.Deg2Rad * Time.deltaTime;

        distance += _radiusSpeed * Time.deltaTime;


        if(_clockwise)
        {
            // E.g. an angle of π/2 gives (0, -1) here and (0, 1) below, so the two modes mirror
            // each other across the x axis.
            transform.localPosition =  origin + new Vector3(Mathf.Cos(-angle), Mathf.Sin(-angle), 0f) * distance;
        }
        else
        {
            transform.localPosition = origin + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * distance;
        }
    }


}
