/*
 * Moves a character controller each physics step by easing its velocity toward the input direction
 * at a configurable acceleration, adding scaled gravity, and deriving the reported velocity from
 * the actual displacement. The owning peer also applies mouse look here, yawing the body and
 * clamping the pitch of the look transform. Network clones instead run a hidden predicted
 * controller from the last synced position and velocity and steer the visible body toward it.
 * SerializeMultiplayerView writes or reads position, velocity and look angles; Knock adds an
 * impulse and freezes acceleration for a time.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    [SerializeField]
    private Transform _lookVector;
    [SerializeField]
    private float _moveSpeed = 10f;
    [SerializeField]
    private float _acceleration = 10f;
    [SerializeField]
    private float _decelerationMultiplier = 1f;
    [SerializeField]
    private float _pitchAngleLimit = 80f;
    [SerializeField]
    private float _airMovement = 0.5f;
    [SerializeField]
    private float _gravityMultiplier = 2f;

    [SerializeField]
    private float _networkInterpolationFactor = 5f;
    [SerializeField]
    private float _maxInterpolatonDelta = 0.5f;

    [SerializeField]
    private float _lookSpringSpeed = 5f;

    public Vector3 velocity { get; private set; }

    private Vector3 _lastSyncedPosition;
    private Vector3 _lastSyncedVelocity;
    private Vector3 _lastSyncedRotation;
    private Vector3 _predictedVelocity;

    /// <summary>
    /// Debug builds only: the fraction of received updates dropped to test prediction.
    /// </summary>
    [SerializeField]
    private float _debugSimulatedPacketLoss;

    private PlayerControls _controls;
    private Player _player;
    private CharacterController _characterController;
    /// <summary>
    /// Only clones get this; it lives in a separate object under the same parent, on the prediction
    /// layer.
    /// </summary>
    private CharacterController _predictedCharacterPosition;

	private Framework.GameTimer _knockedTimer;
	
    private float moveSpeed
    {
        get { return _moveSpeed * _player.speedMultiplier; }
        set { _moveSpeed = value; }
    }

    private void Awake()
    {
        _controls = GetComponent<PlayerControls>();
        _player = GetComponent<Player>();
        _characterController = GetComponent<CharacterController>();

        _lastSyncedPosition = transform.position;
        _lastSyncedRotation = Vector3.zero;
        _lastSyncedVelocity = Vector3.zero;
        _predictedVelocity = Vector3.zero;
		
		_knockedTimer = new Framework.GameTimer(0);
    }

    private void Start()
    {
        velocity = Vector3.zero;
    }

    private void OnPlayerInitialised()
    {
        // Copies the capsule shape so the prediction collides like the real body.
        if (_player.isNetworkClone && _predictedCharacterPosition == null)
        {
            // Create an object to hold the predicted position
            GameObject predictedObject = new GameObject("Predicted position for " + gameObject.name, typeof(CharacterController));
            _predictedCharacterPosition = predictedObject.GetComponent<CharacterController>();
            _predictedCharacterPosition.slopeLimit = _characterController.slopeLimit;
            _predictedCharacterPosition.stepOffset = _characterController.stepOffset;
            _predictedCharacterPosition.center = _characterController.center;
            _predictedCharacterPosition.radius = _characterController.radius;
            _predictedCharacterPosition.height = _characterController.height;
            predictedObject.transform.position = transform.position;
            predictedObject.transform.parent = transform.parent;
            predictedObject.layer = LayerPresets.NetworkPrediction;
        }
    }

    private void OnDestroy()
    {
        if (_predictedCharacterPosition != null)
        {
            Destroy(_predictedCharacterPosition.gameObject);
        }
    }

    // Used to interpolate players
    private void UpdateNetworkClone()
    {
        float x = _lookVector.localRotation.eulerAngles.x;
        // Moves the pitch halfway toward the synced pitch each step; yaw for clones comes from the
        // predicted object's rotation in FixedUpdate.
        x = Mathf.LerpAngle(x, _lastSyncedRotation.x, 0.5f);

        _lookVector.localRotation = Quaternion.Euler(x, 0, 0);
    }

    private void OnLookDelta(Vector2 lookDelta)
    {
        if (!_player.isNetworkClone && !_player.actorHealth.isDead)
        {
            float xAngle = _lookVector.localRotation.eulerAngles.x;
            transform.Rotate(0, lookDelta.x * Mathf.Rad2Deg, 0);
            float rotateDelta = lookDelta.y * Mathf.Rad2Deg;
            // Euler angles come back in 0 to 360, so values above 90 are mapped to negative before
            // clamping; for example 350 becomes -10.
            if (xAngle > 90)
                xAngle -= 360;
            xAngle = Mathf.Clamp(xAngle + rotateDelta, -_pitchAngleLimit, _pitchAngleLimit);
            
            // Make the camera follow the player
            if (_controls.lookSpringActivated)
            {
                // Look spring eases the pitch toward level by a fraction of deltaTime times
                // _lookSpringSpeed each call.
                xAngle = Mathf.Lerp(xAngle, 0, Time.deltaTime * _lookSpringSpeed);
            }
            
            _lookVector.localRotation = Quaternion.Euler(xAngle, 0, 0);
        }
    }

    private void FixedUpdate()
    {
    	if (Time.deltaTime < float.Epsilon)
    		return;
    	
        Vector2 movement = _controls.movement;
        Vector3 targetVelocity = Vector3.zero;

        // Dead, downed or reviving players get a zero target velocity, so they coast to a stop
        // under the same acceleration and gravity.
        if (!_player.actorHealth.isDead && !_player.actorHealth.isDowned && !_player.isReviving)
        {
            if (_player.isNetworkClone)
            {
                UpdateNetworkClone();
            } else
            {
                OnLookDelta(_controls.GetFrameLookDelta());
            }

            if (!_player.actorHealth.isDowned)
            {
                // Move the player
                Vector3 wishVelocity = new Vector3(movement.x, 0, movement.y);

                // Normalize the wish velocity if their magnitude is greater than 1 (i.e. keep the magnitude to 1)
                if (wishVelocity.sqrMagnitude > 1)
                    wishVelocity.Normalize();
                
                targetVelocity = transform.TransformDirection(wishVelocity * moveSpeed);
                
            }           
        }
 
        // Acceleration is scaled down in the air and by the deceleration multiplier when slowing;
        // for example airborne and slowing with acceleration 10, air factor 0.5 and multiplier 1
        // gives 5.
        float acceleration = _acceleration;
        if (!_characterController.isGrounded)
            acceleration *= _airMovement;  
        if (targetVelocity.sqrMagnitude < velocity.sqrMagnitude)
            acceleration *= _decelerationMultiplier; 

		_knockedTimer.Update(Time.deltaTime);
		// While a knock is active, acceleration is zero so the knocked velocity is kept, apart
		// from gravity.
		if (_knockedTimer.running && !_knockedTimer.hasFinished)
			acceleration = 0;
		
        Vector3 pointBeforeMove = transform.position;
        CollisionFlags collisionFlags;

        if (!_player.isNetworkClone)
        {
            // Closes a fraction of the gap each step, capped at the whole gap; for example a 0.02
            // s step at acceleration 10 closes 20 percent.
            Vector3 velocityDiff = (targetVelocity - velocity) * Mathf.Clamp01(Time.fixedDeltaTime * acceleration);    
            velocityDiff += _gravityMultiplier * Physics.gravity * Time.fixedDeltaTime;

            Vector3 moveDir = (velocity + velocityDiff) * Time.fixedDeltaTime;
            collisionFlags = _characterController.Move(moveDir);
        }
        else
        {
            if (_predictedCharacterPosition != null)
            {
                Vector3 velocityDiff = (targetVelocity - _predictedVelocity) * Mathf.Clamp01(Time.fixedDeltaTime * acceleration);    
                velocityDiff += _gravityMultiplier * Physics.gravity * Time.fixedDeltaTime;

                Vector3 moveDir = (_predictedVelocity + velocityDiff) * Time.fixedDeltaTime;
                collisionFlags = _predictedCharacterPosition.Move(moveDir);

                // Correction speed is capped at 110 percent of move speed so the visible body can
                // catch up with a walking prediction.
                Vector3 correctionVelocity = Vector3.ClampMagnitude((_predictedCharacterPosition.transform.position - transform.position) / _networkInterpolationFactor, moveSpeed * 1.1f);

                float correctionAcceleration = _acceleration;
                if (correctionVelocity.sqrMagnitude < velocity.sqrMagnitude)
                    correctionAcceleration *= _decelerationMultiplier; 

                Vector3 correctionVelocityDiff = (correctionVelocity - velocity) * Mathf.Clamp01(Time.fixedDeltaTime * correctionAcceleration); 

                Vector3 correctionMoveDir = (velocity + correctionVelocityDiff) * Time.fixedDeltaTime;
                _characterController.Move(correctionMoveDir);

                this.transform.rotation = Quaternion.Slerp(this.transform.rotation, _predictedCharacterPosition.transform.rotation, 0.5f);
            } else {
                collisionFlags = CollisionFlags.None;
            }
        }
        
        // Velocity is measured from the actual move, so walls and slopes are reflected; vertical
        // speed is zeroed on ceiling hits and when grounded so gravity does not build up.
        Vector3 movementVector = (transform.position - pointBeforeMove) / Time.fixedDeltaTime;
        
        if ((collisionFlags & CollisionFlags.Above) != 0)
        {
            movementVector.y = 0;
        }
        
        if (_characterController.isGrounded)
        {
            movementVector.y = 0;
        }

        velocity = movementVector;
    }

 
    public void SerializeMultiplayerView(MultiplayerBuffer stream)
    {
        if (stream.isWriting)
        {
            // This is written and sent by the player
            _lastSyncedPosition = transform.position;
            _lastSyncedVelocity = velocity;
            // Stores pitch in x and body yaw in y; clones apply x to the look transform and y to
            // the predicted object.
            _lastSyncedRotation = new Vector3(_lookVector.localRotation.eulerAngles.x, transform.rotation.eulerAngles.y);
        }

        // Server logic / Prediction
        stream.Serialize(ref _lastSyncedPosition);
        stream.Serialize(ref _lastSyncedVelocity);
        stream.Serialize(ref _lastSyncedRotation);


        if (stream.isReading)
        {
            if (!Debug.isDebugBuild || UnityEngine.Random.Range(0.0f, 1.0f) >= _debugSimulatedPacketLoss)
            {
                _predictedVelocity = _lastSyncedVelocity;

                if (_predictedCharacterPosition != null)
                {
                    _predictedCharacterPosition.transform.position = _lastSyncedPosition;
                    _predictedCharacterPosition.transform.rotation = Quaternion.Euler(0, _lastSyncedRotation.y, 0);
                }

                if (Vector3.Distance(transform.position, _lastSyncedPosition) > _maxInterpolatonDelta)
                {
                    transform.position = _lastSyncedPosition;
                    DebugUtils.LogWarning("Jump!");
                }
            }   
        }
    }

    /// <summary>
    /// Resets the synced and predicted state to the resurrection point so a clone does not steer
    /// back to where it died.
    /// </summary>
    public void OnResurrection(ResurrectionInfo info)
    {
        _lastSyncedPosition = info.position;
        if (_predictedCharacterPosition != null)
        {
            _predictedCharacterPosition.transform.position = info.position;
        }

        _lastSyncedVelocity = Vector3.zero;
        _predictedVelocity = Vector3.zero;
    }
	
	
	public void Knock(Vector3 amount, float duration)
	{
		// The impulse adds to the current velocity, which the next FixedUpdate builds on;
		// restarting the timer replaces any knock still running.
		velocity += amount;
		
		_knockedTimer.SetTimerLength(duration);
		_knockedTimer.Reset();
		_knockedTimer.StartTimer();
	}
}
