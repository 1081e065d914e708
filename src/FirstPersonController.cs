/*
 * Client-predicted first-person movement. The owner samples input every frame, and on each network
 * tick packs it into MovementData and runs Replicate, which pushes the rigidbody, jumps, pitches
 * the camera and yaws the body. Non-owners replicate default data instead. After each tick the
 * server snapshots the rigidbody into ReconciliationData and sends it through Reconcile, which
 * overwrites the owner's state to match. The tick handlers are attached when the network starts
 * and removed when it stops.
 */
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Transporting;
using GameKit.Dependencies.Utilities.Types;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class FirstPersonController : NetworkBehaviour
{
	[SerializeField]
	private InputActionAsset inputActionAsset;

	private InputAction _horizontalAction;
	private InputAction _verticalAction;
	private InputAction _jumpAction;
	private InputAction _pitchAction;
	private InputAction _yawAction;
	
	private Rigidbody _rigidBody;
	private Transform _camera;
	
	[SerializeField]
	private float movementSpeed;
	
	[SerializeField]
	private float jumpSpeed;
	
	[SerializeField]
	private Vector3 feetOffset;
	
	[SerializeField]
	private float feetRadius;
	
	[SerializeField]
	private LayerMask groundLayers;
	
	[SerializeField]
	private float pitchSensitivity;
	
	[SerializeField]
	private float yawSensitivity;

	[SerializeField]
	private Renderer[] renderers;
	
	/// <summary>
	/// Latest input sampled in Update and read by the next tick handler; values persist until the
	/// next frame overwrites them.
	/// </summary>
	private float _horizontal;
	private float _vertical;
	
	/// <summary>
	/// Set only when jump is held and a sphere of feetRadius, placed at the body position plus
	/// feetOffset, overlaps groundLayers. This means the ground check happens per frame, not inside
	/// Replicate.
	/// </summary>
	private bool _jump;
	
	private float _pitch;
	private float _yaw;

	public override void OnStartNetwork()
	{
		//Collect each InputAction from the assigned InputActions asset
		_horizontalAction = inputActionAsset.FindAction("Horizontal", false);
		// FindAction with false returns null instead of throwing when a name is missing, and the
		// Enable calls below need every action to be found.
		_verticalAction = inputActionAsset.FindAction("Vertical", false);
		_jumpAction = inputActionAsset.FindAction("Jump", false);
		_pitchAction = inputActionAsset.FindAction("Pitch", false);
		_yawAction = inputActionAsset.FindAction("Yaw", false);
		
		//Enable each InputAction
		_horizontalAction.Enable();
		_verticalAction.Enable();
		_jumpAction.Enable();
		_pitchAction.Enable();
		_yawAction.Enable();
		
		//Collect used components from the gameObject
		_rigidBody = GetComponent<Rigidbody>();
		// transform.Find searches only direct children, by exact name; Replicate uses _camera on
		// every tick.
		_camera = transform.Find("Camera");
		
		//Subscribe to FishNet's TimeManager events
		TimeManager.OnTick += TimeManagerTickEventHandler;
		// OnPostTick runs after OnTick, so the server's snapshot reflects the movement applied
		// during this tick.
		TimeManager.OnPostTick += TimeManagerPostTickEventHandler;
	}
	
	public override void OnStopNetwork()
	{
		//Unsubscribe from FishNet's TimeManager events
		TimeManager.OnTick -= TimeManagerTickEventHandler;
		// Removing the same handlers stops the TimeManager from calling into this object after the
		// network stops.
		TimeManager.OnPostTick -= TimeManagerPostTickEventHandler;
	}
	
	public override void OnStartClient()
	{
		//Disble the camera for not-owners
		if (!IsOwner)
		{
			// Only the owner looks through this camera; other clients return here and keep this
			// player's renderers visible.
			_camera.gameObject.SetActive(false);
			return;
		}
		
		//Disable the renderers for the owner
		foreach (var renderer in renderers)
		{
			// The owner hides its own body from its first-person view.
			renderer.enabled = false;
		}
	}
	
	private void Update()
	{
		//Only execute for owners
		if (!IsOwner)
		{
			return;
		}
		
		//Record horizontal and vertical axes' values
		_horizontal = _horizontalAction.ReadValue<float>();
		_vertical = _verticalAction.ReadValue<float>();
		
		//Only jump when jump input and when grounded
		_jump = _jumpAction.IsPressed() && Physics.CheckSphere(_rigidBody.position + feetOffset, feetRadius, groundLayers);
		
		//Record the pitch and yaw axes' values
		_pitch = _pitchAction.ReadValue<float>();
		_yaw = _yawAction.ReadValue<float>();
		
		// Escape switches between a locked, hidden cursor and a free, visible one; this runs only
		// for the owner because of the early return above.
		if (Keyboard.current.escapeKey.wasPressedThisFrame)
		{
			//If the cursor is locked then unlock it...
			if (Cursor.lockState == CursorLockMode.Locked)
			{
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;
			}
			//...else lock it
			else
			{
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			}
		}
	}
	
	private void TimeManagerTickEventHandler()
	{
		//Construct MovementData which will be used to move the controller
		if (IsOwner)
		{
			MovementData md = new MovementData(_horizontal, _vertical, _jump, _pitch, _yaw);
			// The owner feeds its sampled input into the prediction system for this tick.
			Replicate(md);
		}
		//Replicate default data when not the owner
		else
		{
			// Non-owners, including the server for remote players, pass default data rather than
			// their own input.
			Replicate(default);
		}
	}
	
	private void TimeManagerPostTickEventHandler()
	{
		//Only invoke reconcile from the server
		if (!IsServerStarted)
		{
			return;
		}
		
		// Only the server builds snapshots; clients just receive and apply them.
		CreateReconcile();
	}

	[Replicate]
	private void Replicate(MovementData movementData, ReplicateState replicateState = ReplicateState.Invalid, Channel channel = Channel.Unreliable)
	{
		//Move relative to the rigidbody's facing
		Quaternion rotation = _rigidBody.rotation;
		Vector3 right = rotation * Vector3.right;
		Vector3 forward = rotation * Vector3.forward;
		// Normalizing keeps diagonal input as strong as straight input, so (1, 1) gives a force of
		// movementSpeed rather than 1.41 times that. Zero input normalizes to zero, which adds no
		// force.
		Vector3 force = Vector3.Normalize(right * movementData.Horizontal + forward * movementData.Vertical) * movementSpeed;
		_rigidBody.AddForce(force);

		if (movementData.Jump)
		{
			// An impulse adds jumpSpeed divided by mass to the upward velocity at once.
			_rigidBody.AddForce(0f, jumpSpeed, 0f, ForceMode.Impulse);
		}

		//Pitch the camera, clamped to a limited range
		Vector3 cameraAngles = _camera.localEulerAngles;
		// Euler x comes back in the range 0 to 360, so it is mapped to a signed value before
		// clamping; for example, 350 becomes -10, is clamped to ±67.5, then is stored back as 350.
		float pitch = cameraAngles.x > 180f ? cameraAngles.x - 360f : cameraAngles.x;
		pitch = Mathf.Clamp(pitch - movementData.Pitch * pitchSensitivity, -67.5f, 67.5f);
		cameraAngles.x = pitch < 0f ? pitch + 360f : pitch;
		_camera.localEulerAngles = cameraAngles;

		//Yaw the rigidbody
		_rigidBody.MoveRotation(_rigidBody.rotation * Quaternion.Euler(0f, movementData.Yaw * yawSensitivity, 0f));
	}
	
	[Reconcile]
	private void Reconcile(ReconciliationData reconciliationData, Channel channel = Channel.Unreliable)
	{
		//Overwrite the rigidbody's state with the reconciled one
		_rigidBody.Move(reconciliationData.Position, reconciliationData.Rotation);
		// Velocities are overwritten along with the pose, so later simulation continues from the
		// server's motion.
		_rigidBody.linearVelocity = reconciliationData.Velocity;
		_rigidBody.angularVelocity = reconciliationData.AngularVelocity;
	}

    public override void CreateReconcile()
	{
		//Reconciles are created by the server and sent to owner clients, allowing owner clients to correct their movement and match that found by the server.
		
		//Construct ReconciliationData which will be used to overwrite the rigidbody's state
		ReconciliationData rd = new ReconciliationData(_rigidBody.position, _rigidBody.rotation, _rigidBody.linearVelocity, _rigidBody.angularVelocity);
		
		//Send the reconcile data
		Reconcile(rd);
	}

	/// <summary>
	/// Input for one tick. The constructor leaves the tick at its default value; the prediction
	/// system sets it through SetTick.
	/// </summary>
	public struct MovementData : IReplicateData
	{
		private uint _tick;
		
		public readonly float Horizontal;
		public readonly float Vertical;
		
		public readonly bool Jump;
		
		public readonly float Pitch;
		public readonly float Yaw;
		
		public MovementData(float horizontal, float vertical, bool jump, float pitch, float yaw)
		{
			_tick = default;
			
			Horizontal = horizontal;
			Vertical = vertical;
			
			Jump = jump;
			
			Pitch = pitch;
			Yaw = yaw;
		}
		
		public readonly uint GetTick() => _tick;
		public void SetTick(uint value) => _tick = value;
		public void Dispose() { }
	}
	
	/// <summary>
	/// Rigidbody pose and velocities for one tick, with the tick number set through SetTick like
	/// MovementData.
	/// </summary>
	public struct ReconciliationData : IReconcileData
	{
		private uint _tick;
		
		public readonly Vector3 Position;
		public readonly Quaternion Rotation;
		
		public readonly Vector3 Velocity;
		public readonly Vector3 AngularVelocity;
		
		public ReconciliationData(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
		{
			_tick = default;
			
			Position = position;
			Rotation = rotation;
			
			Velocity = velocity;
			AngularVelocity = angularVelocity;
		}
		
		public readonly uint GetTick() => _tick;
		public void SetTick(uint value) => _tick = value;
		public void Dispose() { }
	}
}
