/*
 * Runs a networked first-person player on FishNet's client-side prediction. The owner samples
 * mouse and keys every frame, packs them into a 32-bit control mask on each tick, and replicates
 * it through RunInputs, which turns the view, switches hands, moves the CharacterController and
 * fires the active weapon. The server records position, rotation and both velocities after each
 * tick, and Reconcile writes them back on the client before it replays. Tick handlers are only
 * subscribed by S_startGame or C_startGame and removed by stopGame. Weapon objects are spawned on
 * the server whenever a weapon ID SyncVar changes after the game has started.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using GameKit.Dependencies.Utilities;
using TMPro;
using Unity.Collections;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering;

public class PLAYER_PlayerScript : FishNet.Object.NetworkBehaviour
{
	/// <summary>
	/// Assigned only on the owning client in OnStartClient, so it points at the local player.
	/// </summary>
	public static PLAYER_PlayerScript Instance;

	public TextMeshProUGUI nametag;
	public GameObject healthBar;
	public LayerMask visibilityBlockers;
	public Collider headCollider;
	public Collider bodyCollider;

	public Animator anim;

	/// <summary>
	/// Set by the owner through SetName; its OnChange handler copies the value into the nametag.
	/// </summary>
	public readonly SyncVar<string> Name = new(new SyncTypeSettings {});

	public readonly SyncVar<int> kills = new(new SyncTypeSettings { });

	public readonly SyncVar<int> deaths = new(new SyncTypeSettings { });

	[ReadOnly] public Vector3 spread = Vector3.zero;
	/// <summary>
	/// Holds 256 values in [-1, 1], built in Start from a fixed seed so every peer builds the same
	/// table.
	/// </summary>
	public List<float> spreadRandoms = new();

	/// <summary>
	/// Control bitmask for the current tick, written by SendControls. Bit 0 is W, 1 S, 2 A, 3 D, 4
	/// Space, 5 key 1, 6 key 2, 7 to 9 mouse buttons 0 to 2, and 10 R.
	/// </summary>
	public uint controls = 0;

	/// <summary>
	/// Position in spreadRandoms of the next draw; it wraps from 255 back to 0.
	/// </summary>
	[ReadOnly] public int spreadRandomsPointer = 0;

	/// <summary>
	/// Amount removed on each FixedUpdate. Linear decay subtracts it, and exponential decay
	/// multiplies the strength by one minus it.
	/// </summary>
	[Serialize] [Header("Damage Indicator")] public float damageIndicationDecaySpeed = 0.01f;
	public enum DamageIndicationDecayStyle
	{
		Linear,
		Exponential
	}

	public DamageIndicationDecayStyle damageIndicationDecayStyle = DamageIndicationDecayStyle.Linear;

	/// <summary>
	/// Kept in [0, 1] and used as the alpha of the owner's red damage overlay.
	/// </summary>
	public float currentDamageIndicatorStrength;

	//PLAYER
	public CharacterController cc;

	public Transform _camera; //camera
	public Transform UI_physObjs; //for UI physobjs
	public Transform WeaponAnchorObj; //for weapon anchor

	/// <summary>
	/// Written only on the server by S_setOffhanding; OnChange calls UpdateWeaponVisual on every
	/// peer.
	/// </summary>
	public readonly SyncVar<bool> IsOffhanding = new(new SyncTypeSettings {});

	public AudioSource PlayerAudioSource;
	public float currentSpeed = 0;
	public Vector3 velocity;
	/// <summary>
	/// Knockback velocity kept apart from velocity. While its y is positive it takes the gravity
	/// instead of velocity. On landing it is added into velocity and cleared.
	/// </summary>
	public Vector3 explosiveVelocity;

	[HideInInspector] public bool groundedStatus;
	/// <summary>
	/// Holds the grounded result of the previous tick, so drag for this tick is chosen from last
	/// tick's contact.
	/// </summary>
	[HideInInspector] public bool groundedFrame; //used internally to check for touching the ground


	public bool isGameStarted;

	/// <summary>
	/// x is pitch, clamped to ±85 by Look, and y is yaw, kept in [0, 360).
	/// </summary>
	public Vector2 rotation = Vector2.zero;

	[ReadOnly] public  SERVER_WeaponScript weapon0;
	[ReadOnly] public  SERVER_WeaponScript weapon1;

	/// <summary>
	/// Index into CLIENT_ClientManager gunsList. OnStartServer sets it to -1 before any change
	/// handler is subscribed.
	/// </summary>
	public readonly SyncVar<int> weapon0ID = new(new SyncTypeSettings { });

	public readonly SyncVar<int> weapon1ID = new(new SyncTypeSettings { });

	/// <summary>
	/// Local position of each weapon under WeaponAnchorObj.
	/// </summary>
	private static readonly Vector3 headOffset = new(0.37f, -0.427f, 0.684f);

	[HideInInspector] public SERVER_EntityScript escr;

	// INPUT
	private bool _offhandingCache = false;
	/// <summary>
	/// kb1, kb2 and kbr latch a key-down from Update until the next tick packs and clears them, so
	/// a press between ticks still arrives. The mouse flags hold the current button state and are
	/// reset every frame.
	/// </summary>
	private bool mb0, mb1, mb2, kb1, kb2, kbr = false;
	/// <summary>
	/// Saved arguments for SERVER_ExplosionScript.simulateExplosion, replayed when the owner
	/// re-simulates a tick.
	/// </summary>
	public class cacheExplosion
	{
		public int type { get; set; }
		public Vector3 position { get; set; }
		public PLAYER_PlayerScript target { get; set; }
		public SERVER_EntityScript source { get; set; }
		public bool doDamage { get; set; }
		public float selfKnockback { get; set; }
		public float knockback { get; set; }
		public bool isSource { get; set; }
		public cacheExplosion(int type, Vector3 position, PLAYER_PlayerScript target, SERVER_EntityScript source,
			bool doDamage, float selfKnockback, float knockback, bool isSource)
		{
			this.type = type;
			this.position = position;
			this.target = target;
			this.source = source;
			this.doDamage = doDamage;
			this.selfKnockback = selfKnockback;
			this.knockback = knockback;
			this.isSource = isSource;
		}
	}

	/// <summary>
	/// Keyed by tick number, computed as currentTick plus localReconciliationTimeDifferential.
	/// RunInputs runs every entry under the key of the tick being replayed.
	/// </summary>
	public Dictionary<uint, List<cacheExplosion>> explosionCache = new();

	public UnityEngine.UI.Slider UIhealthBar;

	//SVALUES
	[ReadOnly] public bool S_isTeleporting = false;

	/// <summary>
	/// Target applied on the next RunInputs while S_isTeleporting is set; that tick also zeroes
	/// both velocities and skips the move.
	/// </summary>
	[ReadOnly] public Vector3 S_teleportQueue = Vector3.zero;

	[ReadOnly] public int S_deadFrames = 0;


	//RECONCILIATION
	public PreciseTick CurrentPreciseTick;

	/// <summary>
	/// Tick of the last reconcile data that was received.
	/// </summary>
	public uint currentTick;

	[HideInInspector] public ReplicateState CurrentReplicateState;
	public PreciseTick CurrentRollbackTick;
	/// <summary>
	/// Counts ticks since the last reconcile, so currentTick plus this value gives the tick being
	/// simulated.
	/// </summary>
	public uint localReconciliationTimeDifferential;


	/// <summary>
	/// Input payload for one tick. FishNet manages _tick through GetTick and SetTick, while Tick
	/// carries the owner's last-packet precise tick.
	/// </summary>
	public struct MovementData : IReplicateData
	{
		private uint _tick;
		public uint Controls;
		public float Pitch;
		public float Yaw;
		public PreciseTick Tick;

		public void Dispose()
		{
		}

		public uint GetTick() => _tick;
		public void SetTick(uint Value) => _tick = Value;

		public MovementData(uint controls, float pitch, float yaw, PreciseTick pt)
		{
			_tick = 0;
			Controls = controls;
			Pitch = pitch;
			Yaw = yaw;
			Tick = pt;
		}
	}

	/// <summary>
	/// Server-authoritative state that the client is snapped to before it replays its inputs.
	/// </summary>
	public struct ReconciliationData : IReconcileData
	{
		private uint _tick;
		public readonly Vector3 Position;
		public readonly Quaternion Rotation;
		public readonly Vector3 Velocity;
		public readonly Vector3 ExplosiveVelocity;

		public void Dispose()
		{
		}

		public uint GetTick() => _tick;
		public void SetTick(uint Value) => _tick = Value;

		public ReconciliationData(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 explosiveVel)
		{
			_tick = 0;
			Position = position;
			Rotation = rotation;
			Velocity = velocity;
			ExplosiveVelocity = explosiveVel;
		}
	}

	[ServerRpc] private void SetName(string value) => Name.Value = value;


	/// <summary>
	/// Expands a mask with Helpers.DeserializeUint. RunInputs reads entries 0 to 10 of the result.
	/// </summary>
	private bool[] GetControls(uint intCon)
	{
		return Helpers.DeserializeUint(intCon);
	}

	private bool[] GetControls()
	{
		return GetControls(controls);
	}

	/// <summary>
	/// Needs at least 32 entries. Going from 31 down to 0, each pass shifts left and then sets the
	/// low bit, so bits[i] lands in bit i. For example, bits[4] alone is set, then shifted four
	/// more times, giving 16.
	/// </summary>
	private void SendControls(bool[] bits)
	{
		uint newUint = 0;
		for(int i = 31; i >= 0; i--){
			newUint <<= 1;
			if (bits[i]) newUint |= 1;
		}
		controls = newUint;
	}

	/// <summary>
	/// Returns the next shared random value and advances the pointer, so 255 becomes 0. On the
	/// server it sends the new position to observers so that clients draw from the same place.
	/// </summary>
	public float GetSpreadRand()
	{
		float result = spreadRandoms[spreadRandomsPointer];
		spreadRandomsPointer = (spreadRandomsPointer + 1) % 256;
		if (IsServerInitialized && spreadRandomsPointer % 1 == 0)
			resetSpreadRandoms_RPC(spreadRandomsPointer);
		return result;
	}

	[ObserversRpc]
	public void resetSpreadRandoms_RPC(int syncPos)
	{
		spreadRandomsPointer = syncPos;
	}

	/// <summary>
	/// Reseeding Unity's global Random with a constant makes every instance fill an identical
	/// spread table.
	/// </summary>
	void Start()
	{
		NETWORK_PlayerDataManager.Instance._players[OwnerId].pls = this;
		Random.InitState(1999272);
		for (int i = 0; i < 256; i++)
			spreadRandoms.Add(Random.Range(-1f, 1f));
	}

	/// <summary>
	/// Saturates at 1. For example, a strength of 0.7 plus 0.5 damage gives 1.
	/// </summary>
	public void TakeDamage(float amount)
	{
		currentDamageIndicatorStrength = Mathf.Clamp(currentDamageIndicatorStrength + amount, 0, 1);
	}

	/// <summary>
	/// With the default 0.01 step, linear decay takes 1 to 0 in 100 fixed steps, while exponential
	/// decay goes 1, 0.99, 0.9801 and so on. The clamp stops a linear step from going below zero.
	/// </summary>
	void DecayDamageIndicatorFixedTime()
	{
		if (damageIndicationDecayStyle == DamageIndicationDecayStyle.Linear)
			currentDamageIndicatorStrength -= damageIndicationDecaySpeed;
		if (damageIndicationDecayStyle == DamageIndicationDecayStyle.Exponential)
			currentDamageIndicatorStrength *= (1 - damageIndicationDecaySpeed);
		currentDamageIndicatorStrength = Mathf.Clamp(currentDamageIndicatorStrength, 0, 1);

		if (IsOwner)
		{
			CLIENT_ClientManager.Instance.currentDamageIndicatorImage.color =
				new Color(1, 0, 0, currentDamageIndicatorStrength);
		}
	}

	private void FixedUpdate()
	{
		DecayDamageIndicatorFixedTime();
	}

	/// <summary>
	/// Sphere-casts down from the centre for half the height minus 0.4. The radius is halved while
	/// knockback is still rising.
	/// </summary>
	public bool isGrounded()
	{
		Ray downCast = new Ray(transform.position, Vector3.down);
		float associatedRadius = explosiveVelocity.y > 0 ? cc.radius * 0.5f : cc.radius; //half the radius if moving upwards
		return Physics.SphereCast(downCast, associatedRadius, cc.height / 2 - (0.4f), SERVER_settingsScript.Instance.sv_groundedLayers.Value, QueryTriggerInteraction.Ignore);
	}


	/// <summary>
	/// Refills both magazines but clears the reload delay only of the active hand.
	/// </summary>
	public void forcedAmmoReload()
	{
		weapon0.currentAmmo = weapon0.wv_magazineSize;
		weapon1.currentAmmo = weapon1.wv_magazineSize;
		weapon().reloadDelayTicks = 0;
	}

	[ObserversRpc] public void forcedAmmoReload_RPC() => forcedAmmoReload();

	/// <summary>
	/// Chooses the hand from _offhandingCache, which is set locally by UpdateWeaponVisual, not from
	/// the IsOffhanding SyncVar.
	/// </summary>
	public SERVER_WeaponScript weapon()
	{
		if (_offhandingCache == false)
			return weapon0;
		else return weapon1;
	}

	public SERVER_WeaponScript weapon(bool forceHand)
	{
		if (forceHand == false)
			return weapon0;
		else return weapon1;
	}

	/// <summary>
	/// Does nothing past the log on clients. On the server it despawns the slot's old weapon,
	/// instantiates the prefab for the slot's ID, spawns it with the player's owner as owner,
	/// anchors it, and then refreshes visuals on the server and on the owner.
	/// </summary>
	public void RefreshWeapon(int slot = 0)
	{
		print("refreshing slot: " + slot + " with weapon id "+ (slot == 0 ? weapon0ID.Value : weapon1ID.Value));
		if (!IsServerInitialized)
			return;
		if (slot == 0) {
			if (weapon0 != null)
				FishNet.InstanceFinder.ServerManager.Despawn(weapon0.gameObject);
			weapon0 = Instantiate(CLIENT_ClientManager.Instance.gunsList[weapon0ID.Value].gameObject, gameObject.transform).GetComponent<SERVER_WeaponScript>();
			weapon0.gameObject.SetActive(true);
			weapon0.source = this;
			weapon0.slot.Value = slot;
			weapon0.name = "Weapon";
			FishNet.InstanceFinder.ServerManager.Spawn(weapon0.gameObject, Owner);

			UpdateWeaponTransform(weapon0);
		}
		if (slot == 1) {
			if (weapon1 != null)
				FishNet.InstanceFinder.ServerManager.Despawn(weapon1.gameObject);
			weapon1 = Instantiate(CLIENT_ClientManager.Instance.gunsList[weapon1ID.Value].gameObject, gameObject.transform).GetComponent<SERVER_WeaponScript>();
			weapon1.gameObject.SetActive(true);
			weapon1.source = this;
			weapon1.slot.Value = slot;
			weapon1.name = "Weapon";
			FishNet.InstanceFinder.ServerManager.Spawn(weapon1.gameObject, Owner);

			UpdateWeaponTransform(weapon1);
		}

		RefreshWeaponRPC(base.Owner);
		UpdateWeaponVisual();
	}

	/// <summary>
	/// Re-runs the visual and anchoring on the owning client after the server has spawned a weapon.
	/// </summary>
	[TargetRpc]
	public void RefreshWeaponRPC(NetworkConnection conn) {
		UpdateWeaponVisual();
		UpdateWeaponTransform(weapon());
	}

	public void UpdateWeaponTransform(SERVER_WeaponScript weapon)
	{
		weapon.transform.SetParent(WeaponAnchorObj);
		weapon.transform.localPosition = headOffset;
		weapon.transform.localRotation = Quaternion.Euler(weapon.pivotRotOnPlayer);
		weapon.pivot.transform.localEulerAngles = weapon.pivotRotOnPlayer;
	}

	/// <summary>
	/// Returns until both weapons exist. The spread is read before _offhandingCache changes, so the
	/// old weapon's spread carries over to the new one. The animator is rebound before onEquip runs
	/// on the newly active weapon.
	/// </summary>
	void UpdateWeaponVisual(bool offhanding) {

		if (weapon0 == null || weapon1 == null)
			return;

		Vector2 currentWeaponSpread = weapon().spread;

		if (offhanding)
		{
			weapon0.gameObject.SetActive(false);
			weapon1.gameObject.SetActive(true);
			weapon1.spread = currentWeaponSpread;
			weapon0.name = "Weapon_Off";
			weapon1.name = "Weapon_Active";
		}
		else
		{
			weapon1.gameObject.SetActive(false);
			weapon0.gameObject.SetActive(true);
			weapon0.spread = currentWeaponSpread;
			weapon1.name = "Weapon_Off";
			weapon0.name = "Weapon_Active";
		}

		_offhandingCache = offhanding;
		anim.Rebind();
		weapon().onEquip();
	}

	void UpdateWeaponVisual() {
		UpdateWeaponVisual(IsOffhanding.Value);
	}

	/// <summary>
	/// Signature matches the SyncVar OnChange callback. Only the new value is used.
	/// </summary>
	void UpdateWeaponVisual(bool prev, bool next, bool asServer) {
		UpdateWeaponVisual(next);
	}

	void S_setOffhanding(bool value) {
		IsOffhanding.Value = value;
	}

	/// <summary>
	/// On the server, changing the ID raises OnChange and, once S_startGame has subscribed,
	/// RefreshWeapon. Slots other than 0 and 1 are ignored.
	/// </summary>
	public void setWeapon(int slot, int weaponID) {
		if (slot == 0) {
			weapon0ID.Value = weaponID;
		}
		if (slot == 1) {
			weapon1ID.Value = weaponID;
		}
	}

	/// <summary>
	/// Rejects IDs outside gunsList before changing the slot.
	/// </summary>
	[ServerRpc]
	public void setWeapon_RPC(int slot, int weaponID) {
		if (weaponID < 0 || weaponID >= CLIENT_ClientManager.Instance.gunsList.Count())
			return;
		setWeapon(slot, weaponID);
	}

	public void weaponID_OnChange_mainHand(int prev, int next, bool asServer) {
		RefreshWeapon(0);
	}

	public void weaponID_OnChange_offHand(int prev, int next, bool asServer) {
		RefreshWeapon(1);
	}

	/// <summary>
	/// Links the entity script back to this player and hooks the SyncVar change handlers. The
	/// camera stays off until the game starts.
	/// </summary>
	public override void OnStartNetwork()
	{
		escr = GetComponent<SERVER_EntityScript>();
		escr.pls = this;

		IsOffhanding.OnChange += UpdateWeaponVisual;
		_camera.gameObject.SetActive(false);
		Name.OnChange += UpdateTag;
	}

	public override void OnStartServer()
	{
		setWeapon(0, -1);
		setWeapon(1, -1);
	}

	/// <summary>
	/// The owner registers itself with the managers and sends its chosen name. Non-owners hide the
	/// screen-space health bar.
	/// </summary>
	public override void OnStartClient()
	{
		if (base.IsOwner)
		{
			Instance = this;
			CLIENT_ClientManager.Instance.pls = this;
			SetName(CLIENT_ClientManager.Instance.playerName);
			SERVER_GameManagementScript.Instance.C_PlayerScr = this;
		}

		if (!base.IsOwner)
			UIhealthBar.gameObject.SetActive(false);
	}

	/// <summary>
	/// A second call returns early. The handlers are subscribed before setWeapon so that IDs 0 and
	/// 1 trigger RefreshWeapon. The camera and cursor lock are enabled only if this peer also owns
	/// the player.
	/// </summary>
	public void S_startGame()
	{
		print("game started for server" + (isGameStarted ? " (already started)" : ""));
		if (isGameStarted)
			return;
		isGameStarted = true;

		weapon0ID.OnChange += weaponID_OnChange_mainHand;
		weapon1ID.OnChange += weaponID_OnChange_offHand;
		setWeapon(0, 0);
		setWeapon(1, 1);

		escr.SetHealth(escr.maxHealth);
		TimeManager.OnTick += TimeManagerTickEventHandler;
		TimeManager.OnPostTick += TimeManagerPostTickEventHandler;
		_camera.gameObject.SetActive(false);

		if (base.IsOwner)
		{
			_camera.gameObject.SetActive(true);
			Cursor.lockState = CursorLockMode.Locked;
		}

		UpdateWeaponVisual();
	}

	/// <summary>
	/// Only the owner subscribes the tick handlers. Non-owners on a client do not drive RunInputs
	/// themselves.
	/// </summary>
	public void C_startGame() {
		print("game started for client");
		if (isGameStarted)
			return;
		isGameStarted = true;
		if (base.IsOwner) {
			TimeManager.OnTick += TimeManagerTickEventHandler;
			TimeManager.OnPostTick += TimeManagerPostTickEventHandler;
			_camera.gameObject.SetActive(true);
			Cursor.lockState = CursorLockMode.Locked;
			print("u_started game on client");
		}

	}

	public override void OnStopNetwork()
	{
		stopGame();
	}

	/// <summary>
	/// Undoes both start paths and is also called from OnStopNetwork. Removing a handler that was
	/// never added is harmless for C# events.
	/// </summary>
	public void stopGame()
	{
		isGameStarted = false;
		weapon0ID.OnChange -= weaponID_OnChange_mainHand;
		weapon1ID.OnChange -= weaponID_OnChange_offHand;

		//MOVEMENT
		TimeManager.OnTick -= TimeManagerTickEventHandler;
		TimeManager.OnPostTick -= TimeManagerPostTickEventHandler;
		_camera.gameObject.SetActive(false);
		Cursor.lockState = CursorLockMode.None;
	}


	private void UpdateTag(string prev, string next, bool asServer)
	{
		nametag.text = next;
	}

	/// <summary>
	/// Pitch goes to the camera and UI objects, and yaw goes to the body. For non-owners the value
	/// is also stored as rotation.
	/// </summary>
	public void writeTotalRotation(Vector3 newRotation)
	{
		_camera.localRotation = Quaternion.Euler(new Vector3(newRotation.x, 0, 0));
		UI_physObjs.localRotation = Quaternion.Euler(new Vector3(newRotation.x, 0, 0));
		transform.rotation = Quaternion.Euler(new Vector3(0, newRotation.y, 0));
		if (!IsOwner)
			rotation = new Vector2(newRotation.x, newRotation.y);
	}

	[ObserversRpc(ExcludeOwner = true)]
	public void writeTotalRotation_RPC(Vector3 newRotation)
	{
		writeTotalRotation(newRotation);
	}

	/// <summary>
	/// Owners return early so that their own input is not overwritten by the server's echo.
	/// </summary>
	[ObserversRpc]
	public void updateCamRPC(float Pitch, float Yaw)
	{
		if (IsOwner)
			return; //protect against self overright
		Vector3 newRotation = new Vector3(Pitch, Yaw, 0);
		writeTotalRotation(newRotation);
	}

	public override void CreateReconcile()
	{
		ReconciliationData rd = new(
			transform.position,
			transform.rotation,
			velocity,
			explosiveVelocity);
		Reconcile(rd);
	}

	/// <summary>
	/// Walks up the parent chain and is true if target is this transform or one of its children.
	/// </summary>
	public bool recursivelyCheckIfTargetIsSource(Transform target)
	{
		if (target == null)
			return false;
		if (target == transform)
			return true;
		return recursivelyCheckIfTargetIsSource(target.parent);
	}

	private uint lastLocalReconcileTick = 0;

	public float time = 0;

	/// <summary>
	/// For the owner the active weapon's spread is added to the aim, so the sent and applied
	/// rotation includes the recoil offset.
	/// </summary>
	public Vector3 GetTotalRotation()
	{
		if (IsOwner)
			return rotation + weapon().spread;
		else return rotation;
	}

	private void Awake()
	{
		cc = GetComponent<CharacterController>();
	}

	/// <summary>
	/// Input is sampled only for the owner. Look runs only in the PLAY state with the settings menu
	/// closed.
	/// </summary>
	private void Update()
	{
		time += Time.deltaTime;
		if (IsOwner)
		{
			transform.rotation = Quaternion.Euler(new Vector3(0, rotation.y, 0));
			mb0 = false;
			mb1 = false;
			mb2 = false;
			if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0))
				mb0 = true;
			if (Input.GetMouseButton(1) || Input.GetMouseButtonDown(1))
				mb1 = true;
			if (Input.GetMouseButton(2) || Input.GetMouseButtonDown(2))
				mb2 = true;
			if (Input.GetKeyDown(KeyCode.Alpha1))
				kb1 = true;
			if (Input.GetKeyDown(KeyCode.Alpha2))
				kb2 = true;
			if (Input.GetKeyDown(KeyCode.R))
				kbr = true;
			if (!CLIENT_ClientManager.Instance.settingsMenuOpen &&
				SERVER_GameManagementScript.Instance.currentGameState.Value ==
				SERVER_GameManagementScript.GameState.PLAY)
			{
				Look();
				writeTotalRotation(GetTotalRotation());
			}
		}
	}

	/// <summary>
	/// Yaw wraps through +360 then modulo. For example, 359 plus 2 gives 361, and (361 + 360) % 360
	/// gives 1.
	/// </summary>
	public void Look()
	{
		rotation.y += Input.GetAxisRaw("Mouse X") * 3 * CLIENT_ClientManager.Settings.floatSettings["xSens"];
		rotation.x += -Input.GetAxisRaw("Mouse Y") * 3 * CLIENT_ClientManager.Settings.floatSettings["ySens"];
		rotation.x = Mathf.Clamp(rotation.x, -85f, 85f);
		rotation.y = (rotation.y + 360f) % 360f;
	}

	void LateUpdate()
	{
		if (IsOwner) {
			UIhealthBar.value = escr.health.Value / escr.maxHealth;
		}

		// For other players, the nametag and health bar are hidden when visibilityBlockers cut the
		// line between their camera and the local player's camera. Otherwise they turn to face the
		// viewer.
		if (!IsOwner && SERVER_GameManagementScript.Instance.currentGameState.Value ==
			SERVER_GameManagementScript.GameState.PLAY)
		{
			//line-of-sight oriented nametags
			if (Physics.Linecast(_camera.position, CLIENT_ClientManager.Instance.pls._camera.position,
					visibilityBlockers))
			{
				nametag.gameObject.SetActive(false);
				healthBar.SetActive(false);
			}
			else
			{
				nametag.gameObject.SetActive(true);
				healthBar.SetActive(true);
				if (Camera.main != null)
				{
					nametag.transform.rotation = Camera.main.transform.rotation;
					healthBar.transform.rotation = Camera.main.transform.rotation;
				}
				else
				{
					nametag.transform.rotation = SERVER_GameManagementScript.Instance.C_PlayerScr._camera.transform
						.rotation;
					healthBar.transform.rotation =
						SERVER_GameManagementScript.Instance.C_PlayerScr._camera.transform.rotation;
				}
			}
		}
	}

	/// <summary>
	/// With the settings menu open the list stays empty, so every bit is false and the player
	/// neither moves nor fires. Non-owners pass default so that FishNet supplies the queued or
	/// predicted input.
	/// </summary>
	private void TimeManagerTickEventHandler()
	{
		if (base.IsOwner)
		{
			List<bool> values = new();
			if (!CLIENT_ClientManager.Instance.settingsMenuOpen)
			{
				//Read
				values.Add(Input.GetKey("w"));
				values.Add(Input.GetKey("s"));
				values.Add(Input.GetKey("a"));
				values.Add(Input.GetKey("d"));
				values.Add(Input.GetKey(KeyCode.Space));
				values.Add(kb1);
				kb1 = false;
				values.Add(kb2);
				kb2 = false;
				values.Add(mb0);
				values.Add(mb1);
				values.Add(mb2);
				values.Add(kbr);
				kbr = false;
			}
			// The list is copied into a fixed 32-entry array because SendControls reads all 32
			// positions.
			bool[] movementInputs = new bool[32];
			for(int i = 0; i < values.Count; i++){
				movementInputs[i] = values[i];
			}
			SendControls(movementInputs);

			//Construct the data
			MovementData md = new(
				controls,
				GetTotalRotation().x,
				GetTotalRotation().y,
				TimeManager.GetPreciseTick(TickType.LastPacketTick));


			RunInputs(md);
		}
		else
		{
			RunInputs(default);
		}
	}

	/// <summary>
	/// Only the server creates reconcile snapshots, after each tick's movement.
	/// </summary>
	private void TimeManagerPostTickEventHandler()
	{
		if (!base.IsServerStarted)
			return;
		CreateReconcile();
	}

	[Replicate]
	private void RunInputs(MovementData md, ReplicateState replicateState = ReplicateState.Invalid,
		Channel channel = Channel.Unreliable)
	{
		// Replayed marks re-simulation after a reconcile. Created marks input that really came
		// from the owner, as opposed to predicted input.
		bool isReplaying = (replicateState & ReplicateState.Replayed) > 0;
		bool iscreated = (replicateState & ReplicateState.Created) > 0;

		CurrentRollbackTick = md.Tick;
		if (iscreated && !isReplaying)
		{
			localReconciliationTimeDifferential++;
			CurrentPreciseTick = TimeManager.GetPreciseTick(TickType.LocalTick);
		}

		// The first replay after a new reconcile tick resets the counter to 0, and each later
		// replay adds one, so explosion lookups follow the tick being replayed.
		if (isReplaying)
		{
			if (lastLocalReconcileTick != currentTick)
			{
				lastLocalReconcileTick = currentTick;
				localReconciliationTimeDifferential = 0;
			}
			else
				localReconciliationTimeDifferential++;
		}

		bool[] controls = GetControls(md.Controls);

		// Non-owners and replays use the recorded pitch and yaw. A live owner tick keeps the
		// rotation already applied in Update.
		if (!IsOwner || isReplaying)
		{
			Vector3 totalRotation = new Vector3(md.Pitch, md.Yaw, 0);
			writeTotalRotation(totalRotation);
		}

		if (!IsOwner)
			rotation = new Vector2(md.Pitch, md.Yaw);

		if (IsServerInitialized)
			updateCamRPC(md.Pitch, md.Yaw);

		// A hand switch happens only when exactly one of keys 1 and 2 is pressed. Key 2 selects
		// the offhand and key 1 the main hand, and it is skipped on replays.
		if ((controls[5] ^ controls[6]) && !isReplaying)
		{
			bool offhanding = controls[6];
			if (IsServerInitialized)
				S_setOffhanding(offhanding);
			UpdateWeaponVisual(offhanding);
		}

		groundedStatus = isGrounded();
		if (groundedStatus == false)
			groundedFrame = false;
		Vector3 input = Vector3.zero;
		// W and S drive local x and A and D drive local z. The yaw minus 90 degrees turns this
		// into world movement.
		if (controls[0])
			input.x++;
		if (controls[1])
			input.x--;
		if (controls[2])
			input.z++;
		if (controls[3])
			input.z--;

		input = Quaternion.Euler(transform.rotation.eulerAngles + new Vector3(0, -90, 0)) *
		        input; // apply yaw direction to movement
		Vector3 controlledVelocity = new Vector3(velocity.x, 0, velocity.z);
		currentSpeed = Vector3.Dot(controlledVelocity, input);
		// Acceleration per tick is capped at one fiftieth of the move speed. With a speed of 10,
		// standing still gives min(10, 0.2) = 0.2, while moving at 9.9 along the input gives 0.1.
		float targetSpeed = Mathf.Clamp(
			SERVER_settingsScript.Instance.sv_moveSpeed.Value - currentSpeed, 0, SERVER_settingsScript.Instance.sv_moveSpeed.Value/50);
		// While knockback rises, only its y takes gravity and the input speed is not applied. Drag
		// then uses last tick's contact: on the ground it zeroes vertical speed, and in the air it
		// keeps it.
		Vector3 inputSpeed = controlledVelocity + input.normalized * targetSpeed;

		//gravity + speed control
		if (explosiveVelocity.y > 0)
			explosiveVelocity = new Vector3(explosiveVelocity.x,
				explosiveVelocity.y - SERVER_settingsScript.Instance.sv_gravityMult.Value, explosiveVelocity.z);
		else
			velocity = new Vector3(inputSpeed.x, velocity.y - SERVER_settingsScript.Instance.sv_gravityMult.Value,
				inputSpeed.z);

		//drag
		if (groundedFrame)
			velocity = new Vector3(velocity.x * SERVER_settingsScript.Instance.sv_groundDrag.Value, 0,
				velocity.z * SERVER_settingsScript.Instance.sv_groundDrag.Value);
		else
			velocity = new Vector3(velocity.x * SERVER_settingsScript.Instance.sv_aerialDrag.Value, velocity.y,
				velocity.z * SERVER_settingsScript.Instance.sv_aerialDrag.Value);

		//jump
		groundedFrame = groundedStatus;
		// On landing the knockback is merged into velocity. A held jump replaces the vertical
		// speed, and the knockback is cleared.
		if (groundedStatus)
		{
			velocity += explosiveVelocity;
			if (controls[4])
				velocity = new Vector3(velocity.x, SERVER_settingsScript.Instance.sv_jumpForce.Value, velocity.z);
			explosiveVelocity = Vector3.zero;
		}

		if (S_isTeleporting)
		{
			S_isTeleporting = false;
			transform.position = S_teleportQueue;
			velocity = Vector3.zero;
			explosiveVelocity = Vector3.zero;
		}
		else cc.Move((velocity + explosiveVelocity) / 60f);

		// Each tick moves by the sum of the two velocities divided by 60, unless a teleport
		// happened.
		currentSpeed = new Vector3(velocity.x, 0, velocity.z).magnitude;

		// Weapon triggers and reload run only for real, non-replayed input, so re-simulation never
		// fires twice.
		if (iscreated && !isReplaying)
		{
			SERVER_WeaponScript weap = weapon();
			weap.evalMB0(controls[7]);
			weap.evalMB1(controls[8]);
			weap.evalMB2(controls[9]);
			if (controls[10]) {
				weap.Reload();
			}
		}

		//CLIENTS SIDE ONLY
		if (IsOwner && isReplaying && iscreated)
		{
			// During the owner's replay, explosions cached for this tick are simulated again so
			// their knockback is part of the corrected path.
			Vector3 totalRotation = new Vector3(md.Pitch, md.Yaw, 0);
			writeTotalRotation(totalRotation);
			uint explosionCacheIndex = currentTick + localReconciliationTimeDifferential;

			if (explosionCache.ContainsKey(explosionCacheIndex))
				foreach (cacheExplosion ce in explosionCache[explosionCacheIndex])
				{
					SERVER_ExplosionScript.simulateExplosion(ce.type, ce.position, ce.target, ce.source, ce.doDamage,
						ce.selfKnockback, ce.knockback, ce.isSource);
				}

		}
	}

	/// <summary>
	/// Snaps transform and velocities to the server state and stores its tick for the replay
	/// bookkeeping in RunInputs.
	/// </summary>
	[Reconcile]
	private void Reconcile(ReconciliationData rd, Channel channel = Channel.Unreliable)
	{
		//force vars
		transform.position = rd.Position;
		transform.rotation = rd.Rotation;
		velocity = rd.Velocity;
		explosiveVelocity = rd.ExplosiveVelocity;

		currentTick = rd.GetTick();
	}
}
