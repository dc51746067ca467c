/*
 * Moves the player from input with acceleration and deceleration ramps, and runs scripted moves
 * for cutscenes and pushing. OnMove stores the stick value; FixedUpdate passes it to MoveUpdate,
 * which tracks press and release timers, drives the Idle flag and animator direction, and lets
 * DoMoveUpdate move the Rigidbody2D by CalcMoveStep. ArtificialMoveBuilder collects options and
 * starts one of two coroutines on the player's move controller: a straight timed lerp, or a
 * per-physics-step loop that mixes the player's input into a scripted offset under collider
 * constraints. A registered pushable object replaces the base speed with its own and sets the
 * Pushing animation.
 */
using Cinemachine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody2D), typeof(SpriteRenderer))]
public class PlayerMoveController : MonoBehaviour
{
    /// <summary>
    /// Base speed per second at full ramp, multiplied by mSpeed; replaced by the pushed object's
    /// speed while one is registered.
    /// </summary>
    public float Speed = 0.05f;
    public float SpeedWhenPushing = 0.5f;

    /// <summary>
    /// Seconds taken to ramp from standstill to full speed and from full speed back to a stop.
    /// </summary>
    public float TimeToFullSpeed = 1f;
    public float TimeToFullStop = 1f;

    [Header("Debug")]
    public bool Cheat = true;

    internal bool AllowMovement = true;
    internal bool AllowTurning = true;

    /// <summary>
    /// Multiplies both the walking speed and the animator speed; 1 normally, 8 in cheat mode.
    /// </summary>
    float mSpeed = 1.0f;
    /// <summary>
    /// float.MaxValue means fully stopped, -1 marks a tick with input held, and counting from 0
    /// starts on the first tick after release.
    /// </summary>
    float timeSinceReleased = float.MaxValue;
    float timeSincePressed;
    internal Vector2 lastMeaningfulInput;//direction quando si lascia il tasto
    internal Vector2 lastMeaningfulDirection;//direzione effettiva dal movimento fatto

    Vector2 currentInput;
    PlayerMainController player;
    bool isPushing;
    /// <summary>
    /// Ends the complex scripted move early; each scripted move passes it to its callback and then
    /// clears it.
    /// </summary>
    bool requestMovementCancellation;
    PixelMovable registeredPixelMovable;
    /// <summary>
    /// Position at the start of the latest FixedUpdate, used by GetFixedMoveOffset.
    /// </summary>
    Vector2 lastPos;
    public float AnimationSpeedMultiplier;

    internal Vector2 GetPosition()
    {
        return this.transform.position;
    }

    internal void CancelMovement()
    {
        requestMovementCancellation = true;
    }

    public void setPushing(bool value)
    {
        isPushing = value;
        player.animator.SetBool("Pushing", value);
    }

    internal Vector2 GetCurrentInput()
    {
        return currentInput;
    }

    private void Awake()
    {
        player = GetComponent<PlayerMainController>();
    }
    public void OnMove(InputAction.CallbackContext context)
    {
        // Any phase other than Started or Performed, such as Canceled, zeroes the input.
        if (context.phase == InputActionPhase.Performed || context.phase == InputActionPhase.Started)
        {
            currentInput = context.ReadValue<Vector2>();
        }
        else
        {
            currentInput = Vector2.zero;
        }
    }

    internal void DeregisterMovable(PixelMovable pixelMovable)
    {
        // Only the currently registered object can clear itself, so a late call from a previously
        // pushed object leaves the new one in place.
        if (registeredPixelMovable == pixelMovable)
        {
            registeredPixelMovable = null;
            setPushing(false);
        }
    }

    internal void RegisterMovable(PixelMovable pixelMovable)
    {
        // Switching to a different object unlinks the old one from the player first; registering
        // the same object again does nothing.
        if (registeredPixelMovable != pixelMovable)
        {
            if (registeredPixelMovable != null)
            {
                registeredPixelMovable.Unlink(Globals.Player);
            }
            registeredPixelMovable = pixelMovable;
            setPushing(true);
        }
    }

    private IEnumerator DoArtificiallyMove(Vector2 offset, Vector2 direction, bool stayIdle = false, Action<bool> callback = null)
    {
        Vector2 startPosition = transform.position;
        Vector2 finalPosition = this.transform.position.AsV2() + offset;
        // Duration is 0.2 s per unit of distance: an offset of length 5 takes 1 s, and a zero
        // offset finishes at once.
        float idealDuration = offset.magnitude * 0.2f;

        SetIdle(stayIdle);
        // A zero direction keeps the previous facing.
        if (direction.sqrMagnitude > 0f)
        {
            lastMeaningfulDirection = direction;
        }
        SetAnimationSpeed(1f);
        yield return Anims.RepeatEnumerator(idealDuration, (t) =>
        {
            Vector2 pos = Vector2.Lerp(startPosition, finalPosition, t);
            player.body.MovePosition(pos);
            return false;
        }, true);

        SetIdle(true);
        // With zero input, refreshes the Idle flag and animator parameters after the move; this
        // coroutine reads the cancellation flag only when reporting it here.
        MoveUpdate(Time.deltaTime, Vector3.zero, Vector3.zero);
        callback?.Invoke(requestMovementCancellation);
        requestMovementCancellation = false;
    }

    private IEnumerator DoArtificiallyMove_Complex(Vector2 offset, float speed, float influenceSameDirection, float influenceOppositeDirection, MoveFreedom moveFreedom, Collider2D constraints, bool constraintsAreContainer, float constraintsPrecision, bool stayIdle, bool allowOvershoot, Action<bool> callback)
    {
        Vector2 startPosition = this.transform.position.AsV2();
        Vector2 finalPosition = startPosition + offset;

        SetIdle(stayIdle);
        // Each physics step moves offset * speed * fixedDeltaTime: offset (4,0) at speed 0.5 with
        // a 0.02 s step advances 0.04, covering the whole offset in 2 s.
        float idealDuration = 1f / speed;

        SetFacing(currentInput, true);

        bool endLoopCondition = false;
        while (!endLoopCondition && !requestMovementCancellation)
        {
            // While TickUpdate is paused the loop waits a physics step without moving.
            if (TickUpdate.pause)
            {
                yield return new WaitForFixedUpdate();
            }
            else
            {

                float magnitude = 1f / idealDuration * Time.fixedDeltaTime;

                Vector2 direction = offset * magnitude;
                Direction directionDir = DirectionMethods.fromVector(currentInput);
                Direction directionDirRef = DirectionMethods.fromVector(direction);

                // The player's input, reduced to a four-way direction, scales the step: agreeing
                // with the scripted direction multiplies it by influenceSameDirection (2 by
                // default), opposing it by influenceOppositeDirection (0.5 by default).
                if (DirectionMethods.opposite(directionDir) == directionDirRef)
                {
                    direction *= influenceOppositeDirection;
                }
                else if (directionDir == directionDirRef)
                {
                    direction *= influenceSameDirection;
                }

                // With complete freedom only the step's dominant axis stays scripted; the other
                // axis comes from the player's input, so they can steer sideways.
                if (moveFreedom == MoveFreedom.Complete)
                {
                    if (direction.IsXMagnitudeHigher())
                    {
                        direction = new Vector2(direction.x, currentInput.y * magnitude);
                    }
                    else
                    {
                        direction = new Vector2(currentInput.x * magnitude, direction.y);
                    }
                }

                Vector2 newPosition = this.transform.position.AsV2() + direction;

                bool permissionToMove = true;
                // Probes constraintsPrecision units ahead of the collider center along the step; a
                // zero step probes the center itself.
                Vector2 checkingPoint = GetColliderCenter() + direction.normalized * constraintsPrecision;
                if (constraints != null)
                {
                    // When the probe fails, each axis is retried alone: if the Y-only probe also
                    // fails the vertical part of the move is dropped, if the X-only probe fails
                    // the horizontal part is dropped, and if both fail the move stops and the loop
                    // ends.
                    if (!checkConstraints(constraints, checkingPoint, constraintsAreContainer))
                    {
                        Vector2 newOnlyYPos = new Vector2(this.transform.position.x, checkingPoint.y);
                        Vector2 newOnlyXPos = new Vector2(checkingPoint.x, this.transform.position.y);
                        bool horizontalCheckFailed = !checkConstraints(constraints, newOnlyYPos, constraintsAreContainer);
                        bool verticalCheckFailed = !checkConstraints(constraints, newOnlyXPos, constraintsAreContainer);
                        if (horizontalCheckFailed && verticalCheckFailed)
                        {
                            permissionToMove = false;
                        }
                        else if (horizontalCheckFailed)
                        {
                            newPosition = new Vector2(newPosition.x, transform.position.y);
                        }
                        else if (verticalCheckFailed)
                        {
                            newPosition = new Vector2(transform.position.x, newPosition.y);
                        }
                    }
                }

                if (permissionToMove)
                {
                    if (moveFreedom == MoveFreedom.Complete)
                    {
                        // The end test uses the position before this step's MovePosition takes
                        // effect; complete freedom uses the orthogonal variant from Utils.
                        endLoopCondition = Utils.HasSurpassedFinalOrtogonal(transform.position, startPosition, finalPosition);
                    }
                    else
                    {
                        endLoopCondition = Utils.HasSurpassedFinal(transform.position, startPosition, finalPosition);
                    }
                    if (moveFreedom == MoveFreedom.Complete)
                    {
                        player.body.MovePosition(newPosition);
                    }
                    else if (endLoopCondition && !allowOvershoot)
                    {
                        player.body.MovePosition(finalPosition);
                    }
                    else
                    {
                        player.body.MovePosition(newPosition);
                    }
                }
                else
                {
                    endLoopCondition = true;
                }


                // Every step raises the Move event with false and refreshes facing from the
                // current input.
                PlayerEvents.Instance().Move(false);
                SetFacing(currentInput, true);

                yield return new WaitForFixedUpdate();
            }
        }

        SetIdle(true);
        MoveUpdate(Time.deltaTime, Vector3.zero, Vector3.zero);
        callback?.Invoke(requestMovementCancellation);
        requestMovementCancellation = false;
    }

    private bool checkConstraints(Collider2D constraints, Vector2 position, bool constraintsAreContainer)
    {

        // In container mode the point must lie inside the collider; otherwise it must lie outside.
        bool check = constraints.OverlapPoint(position);
        return constraintsAreContainer == check;
    }

    internal void Face(MonoBehaviour component)
    {
        Face(component.gameObject);
    }
    internal void Face(GameObject gameObject)
    {
        // A zero-offset simple move with a facing set: it finishes at once, leaving the player
        // idle and turned toward the target.
        new ArtificialMoveBuilder().SetFacing(gameObject.transform.position - transform.position).SetStayIdle(true).Move();
    }
    internal void Face(Vector2 direction)
    {
        new ArtificialMoveBuilder().SetFacing(direction).SetStayIdle(true).Move();
    }

    public void OnCheat(InputAction.CallbackContext context)
    {
        SetCheat(context.phase != InputActionPhase.Canceled);
    }

    private void FixedUpdate()
    {
        // Recorded before this tick's move request, so GetFixedMoveOffset reports the displacement
        // since this point.
        lastPos = transform.position;
        if (!player.isDeadOrFaint())
        {
            if (AllowMovement)
            {
                MoveUpdate(Time.fixedDeltaTime, currentInput);
            }
        }
    }

    public Vector2 GetFixedMoveOffset()
    {
        return transform.position.AsV2() - lastPos;
    }

    public Vector2 GetColliderCenter()
    {
        return player.collider.bounds.center.AsV2();
    }

    internal void SetIdle(bool value)
    {
        if (player.animator != null)
        {
            player.animator.SetBool("Idle", value);
        }
    }
    private void DoMoveUpdate(Vector2 input, float deltaTime)
    {
        Vector2 startPosition = player.body.position;
        Vector2 offset = CalcMoveStep(currentInput) * deltaTime;

        player.body.MovePosition(startPosition + offset);

        // After stepping, a pushed object the player no longer faces is unlinked, which ends the
        // push.
        if (registeredPixelMovable && !Globals.Player.isLookingAt(registeredPixelMovable.gameObject, registeredPixelMovable.collider, registeredPixelMovable.PlayerShouldLookTowardCenterToMoveThis))
        {
            registeredPixelMovable.Unlink(Globals.Player);
        }

    }
    /// <summary>
    /// The step the next fixed tick would take, computed without moving.
    /// </summary>
    public Vector2 CalcTheoreticalMoveUpdate()
    {
        return CalcMoveStep(currentInput) * Time.fixedDeltaTime;
    }

    private void MoveUpdate(float deltaTime, Vector2 input, bool forceMove = false)
    {
        MoveUpdate(deltaTime, input, input.normalized, forceMove);
    }
    private void MoveUpdate(float deltaTime, Vector2 input, Vector2 direction, bool forceMove = false)
    {
        // Walking is frozen entirely while any spin animation state plays.
        if (player.mana.isSpinAnimationGoing())
        {
            return;
        }
        bool isInput = input.sqrMagnitude > 0f;
        // Release timing: the last held tick leaves -1, the first tick without input resets the
        // press timer and sets 0, later ticks add deltaTime until TimeToFullStop is reached.
        if (!isInput && timeSinceReleased < TimeToFullStop)
        {
            timeSincePressed = 0;
            if (timeSinceReleased < 0f)
            {
                timeSinceReleased = 0f;
            }
            else
            {
                timeSinceReleased += deltaTime;
            }
        }
        bool skipWalk = false;
        if (!forceMove)
        {
            // Without forceMove, disallowed turning or a finished stop sets Idle and skips
            // walking; since timeSinceReleased starts at float.MaxValue, the player begins idle.
            if (!AllowTurning || (!isInput && timeSinceReleased >= TimeToFullStop))
            {
                SetIdle(true);
                skipWalk = true;
            }
        }

        if (!skipWalk)
        {
            PlayerEvents.Instance().Move(true);

            if (isInput)
            {
                timeSinceReleased = -1f;
                timeSincePressed = timeSincePressed + deltaTime;
            }
            SetIdle(false);

            if ((forceMove || AllowMovement))
            {
                DoMoveUpdate(input, deltaTime);
            }

            // Keeps the last non-zero input for the deceleration in CalcMoveStep, and the last
            // non-zero direction for facing.
            if (input.sqrMagnitude > 0f)
            {
                lastMeaningfulInput = input;
            }
            if (direction.sqrMagnitude > 0f)
            {
                lastMeaningfulDirection = direction;
            }
        }
        // Runs even when idle so the animator always faces lastMeaningfulDirection.
        SetAnimationSpeed(mSpeed);
    }

    public void SetFacing(Vector2 newMeaningfulDirection, bool onlyIfNonZero = false)
    {
        // With onlyIfNonZero a zero vector keeps the previous facing.
        if (!onlyIfNonZero || newMeaningfulDirection.sqrMagnitude > 0f)
        {
            lastMeaningfulDirection = newMeaningfulDirection;
        }
        SetAnimationSpeed(mSpeed);
        PlayerEvents.Instance().Move(true);
    }

    internal void SetAnimationSpeed(float speed)
    {
        // The blend parameters follow the facing direction, not the actual velocity.
        player.animator.SetFloat("SpeedX", lastMeaningfulDirection.x);
        player.animator.SetFloat("SpeedY", lastMeaningfulDirection.y);
        player.animator.speed = speed * AnimationSpeedMultiplier;
    }

    private Vector3 CalcMoveStep(Vector2 input)
    {
        Vector3 direction = input * GetSpeed();
        float multiplier = 1f;
        // Acceleration: with TimeToFullSpeed 1, input held for 0.5 s gives a multiplier of 0.5. On
        // the first tick after release timeSinceReleased is 0, so neither branch runs and zero
        // input yields no step.
        if (input.sqrMagnitude > 0f && timeSincePressed < TimeToFullSpeed)
        {
            multiplier = Mathf.Lerp(0f, 1.0f, timeSincePressed / TimeToFullSpeed);
        }
        else if (timeSinceReleased > 0f && timeSinceReleased < TimeToFullStop)
        {
            // Deceleration: 0.25 s after release with TimeToFullStop 1 the multiplier is 0.75.
            multiplier = Mathf.Lerp(1f, 0f, timeSinceReleased / TimeToFullStop);
            // While stopping, the last input keeps the walk going and slows it from full speed.
            direction = lastMeaningfulInput * GetSpeed();
        }

        return direction * multiplier;
    }

    private void SetCheat(bool value)
    {
        // With Cheat on and LeftShift held, speed and animation run 8 times faster and the
        // collider becomes a trigger, so solid colliders stop blocking the player; otherwise both
        // are restored.
        if (Cheat && Input.GetKey(KeyCode.LeftShift))
        {
            mSpeed = 8f;
            player.collider.isTrigger = true;
        }
        else
        {
            mSpeed = 1f;
            player.collider.isTrigger = false;
        }
    }

    public Vector2 GetDirection()
    {
        return lastMeaningfulDirection;
    }
    internal bool DirectionEquals(Direction direction)
    {
        return direction == DirectionMethods.fromVector(GetDirection());
    }
    /// <summary>
    /// Checks one component of the facing, so a diagonal (1,1) contains both Up and Right; any
    /// other Direction value returns false.
    /// </summary>
    internal bool DirectionContainsComponent(Direction direction)
    {
        Vector2 refVector = GetDirection();
        if (direction == Direction.Up)
        {
            return refVector.y > 0;
        }
        if (direction == Direction.Right)
        {
            return refVector.x > 0;
        }
        if (direction == Direction.Down)
        {
            return refVector.y < 0;
        }
        if (direction == Direction.Left)
        {
            return refVector.x < 0;
        }
        return false;
    }

    public float GetSpeed()
    {
        return mSpeed * (registeredPixelMovable != null ? registeredPixelMovable.speed : Speed);
    }

    public void ResetInputTimings()
    {
        // Restores the resting state, so the next press ramps up from zero speed.
        this.timeSincePressed = 0;
        this.timeSinceReleased = float.MaxValue;
    }

    /// <summary>
    /// Fluent options for one scripted move; Move starts it as a coroutine on the player's move
    /// controller.
    /// </summary>
    public class ArtificialMoveBuilder
    {
        private Vector2 offset = Vector2.zero;//used always
        /// <summary>
        /// When set, replaces the offset at Move time with the distance from the player's position
        /// at that moment.
        /// </summary>
        private Vector2? targetPoint = null;
        private float speed;//used when complex
        private float influenceSameDirection = 2f;
        private float influenceOppositeDirection = 0.5f;
        private bool stayIdle;
        private MoveFreedom moveFreedom;//used when complex
        private bool allowOvershoot;

        private Collider2D constraints;//used when complex
        private bool constraintsAreContainer = true;
        private float constraintsPrecision = 1f; //used when complex
        private Action<bool> callback;
        /// <summary>
        /// Used only by the simple move; when unset, the player faces along the offset.
        /// </summary>
        private Vector2? facing;

        public ArtificialMoveBuilder SetOffset(Vector2 value)
        {
            this.offset = value;
            return this;
        }

        public ArtificialMoveBuilder SetTargetPoint(Vector2 value)
        {
            this.targetPoint = value;
            return this;
        }

        public ArtificialMoveBuilder SetSpeed(float value)
        {
            this.speed = value;
            return this;
        }

        public ArtificialMoveBuilder SetInfluenceSameDirection(float value)
        {
            this.influenceSameDirection = value;
            return this;
        }

        public ArtificialMoveBuilder SetInfluenceOppositeDirection(float value)
        {
            this.influenceOppositeDirection = value;
            return this;
        }

        public ArtificialMoveBuilder SetStayIdle(bool value)
        {
            this.stayIdle = value;
            return this;
        }

        public ArtificialMoveBuilder SetMoveFreedom(MoveFreedom value)
        {
            this.moveFreedom = value;
            return this;
        }

        public ArtificialMoveBuilder SetConstraints(Collider2D value)
        {
            this.constraints = value;
            return this;
        }

        public ArtificialMoveBuilder SetConstraintsAreContainer(bool value)
        {
            this.constraintsAreContainer = value;
            return this;
        }

        public ArtificialMoveBuilder SetAllowOvershoot(bool value)
        {
            this.allowOvershoot = value;
            return this;
        }

        public ArtificialMoveBuilder SetConstraintsPrecision(float value)
        {
            this.constraintsPrecision = value;
            return this;
        }

        public ArtificialMoveBuilder SetCallback(Action<bool> value)
        {
            this.callback = value;
            return this;
        }
        public ArtificialMoveBuilder SetCallbackNoParams(Action value)
        {
            // Wraps a parameterless action, dropping the cancellation flag the move reports.
            this.callback = value.ignoreParams<bool>();
            return this;
        }
        public ArtificialMoveBuilder SetFacing(Vector2? value)
        {
            this.facing = value;
            return this;
        }

        public ArtificialMoveBuilder SetInfluence(float sameDirection, float oppositeDirection)
        {
            return this.SetInfluenceSameDirection(sameDirection).SetInfluenceOppositeDirection(oppositeDirection);
        }
        public ArtificialMoveBuilder SetConstraints(Collider2D collider, bool isContainer, float precision)
        {
            return this.SetConstraints(collider).SetConstraintsAreContainer(isContainer).SetConstraintsPrecision(precision);
        }

        public void Move()
        {
            // Always drives Globals.Player's move controller, whichever object builds the move.
            PlayerMoveController player = Globals.Player.move;

            if (targetPoint != null)
            {
                offset = this.targetPoint.Value - player.transform.position.AsV2();
            }

            // Any freedom other than None picks the complex per-step move; speed, constraints and
            // influence apply only there.
            if (moveFreedom != MoveFreedom.None)
            {
                player.StartCoroutine(player.DoArtificiallyMove_Complex(offset, speed, influenceSameDirection, influenceOppositeDirection, moveFreedom, constraints, constraintsAreContainer, constraintsPrecision, stayIdle, allowOvershoot, callback));
            }
            else
            {
                player.StartCoroutine(player.DoArtificiallyMove(offset, facing.GetValueOrDefault(offset), stayIdle, callback));
            }

        }
    }
}
