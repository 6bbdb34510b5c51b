/*
 * Flies a networked player plane and drives its heads-up display. The local instance reads
 * keyboard and mouse input each frame, then in FixedUpdate applies thrust, drag, lift and control
 * torque, and places HUD markers over other players. Other instances turn off their camera and
 * audio listener and tag themselves "NonLocalPlayer", and MarkPlayers uses that tag to find
 * targets. Part spawning, bullets, object destruction and score changes go through Commands so
 * they run on the server. Alive state and score are reported through
 * ServerController.UpdatePlayerSettings, and Respawn restores the multipliers that Start saved
 * before picking a new start pose.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class PlaneController : NetworkBehaviour {

	public Rigidbody rb;
	/// <summary>
	/// Update keeps this between 0 and 100 and changes it in steps of 10, so the starting value of
	/// 50 stays on multiples of 10.
	/// </summary>
	public int throttle = 50;
	public Vector3 bulletForce = new Vector3(0f, 0f, 0f);

	//Force Multipliers
	public float pitchOffset = 0.0f;
	public float rollOffset = 0.0f;
	/// <summary>
	/// Builds up random drift while rudderGone is set. Respawn puts it back to zero.
	/// </summary>
	private float yawOffset = 0.0f;
	public float throttleMultiplier = 0.075f; 
	public float rollMult = 3.0f;
	public float pitchMult = 2.0f;
	public float yawMult = 50f;
	public float liftMultiplier = 0.1f;

	//Drag Multipliers
	public float xDrag = 0.001f;
	public float yDrag = 1f;
	public float zDrag = 1f;
	public float stallSpeed = 5f;
	public float losses = 0.1f;

	//Damage
	public bool rudderGone = false;
	public bool wingGone = false;
	public bool elGone = false;
	public bool isAlive = true;
	/// <summary>
	/// The number of FixedUpdate steps between bullet volleys. fireBrake counts up to this value.
	/// </summary>
	public float frameFireBrake = 5f;

	public Text speedText;
	public Text throttleText;
	public Text altitudeText;
	public Transform propellorTR;

	public CameraController cameraController;

	/// <summary>
	/// Starts equal to frameFireBrake, so the first trigger press fires at once.
	/// </summary>
	private float fireBrake = 5f;

	public ServerController sC;

	public Mesh elUp;
	public Mesh elDown;
	public Mesh elNeutral;
	public MeshFilter eL;

	public Mesh wLeft;
	public Mesh wRight;
	public Mesh wNeutral;
	public MeshFilter wing;

	public Mesh rLeft;
	public Mesh rRight;
	public Mesh rNeutral;
	public MeshFilter rudder;

	public MeshFilter body;

	private float pitchForce, yawForce, rollForce;

	/// <summary>
	/// Local-space velocity components. Index 0 is forward speed because the plane flies along
	/// transform.right, which is the direction StartPosRot launches it in.
	/// </summary>
	private float[] speeds;
	private Vector3 locVel;
	private float forwardSpeed;

	/// <summary>
	/// Multipliers saved in Start for the local player, so Respawn can undo any changes made to
	/// them.
	/// </summary>
	private float initYaw;
	private float initPitch;
	private float initRoll;
	private float initThrottle;
	private float initLift;

	/// <summary>
	/// Looked up by the string key that CmdSpawnObjects receives. Commands run on the server's copy
	/// of this object, so every instance builds this dictionary in Start.
	/// </summary>
	public Dictionary<string, GameObject> spawnablePrefabs;

	public GameObject netWing;
	public GameObject netBody;
	public GameObject netRudder;
	public GameObject netProp;
	public GameObject netEl;
	public GameObject netBullet;

	/// <summary>
	/// Both dictionaries are keyed by the target object. One holds its position marker and the
	/// other its lead marker, and MarkPlayers adds and removes the two together.
	/// </summary>
	private Dictionary<GameObject, GameObject> playerMarkers;
	private Dictionary<GameObject, GameObject> shooterMarkers;
	public Sprite markerImg;
	public Sprite shootMarkerImg;
	public Sprite targetMarkerImg;
	public Sprite targetShootMarkerImg;
	public GameObject parentPanel;
	/// <summary>
	/// The canvas size in scaled units. MarkPlayers uses it to skip targets that fall outside the
	/// panel.
	/// </summary>
	private float canvasScale;
	private float canvasWidth;
	private float canvasHeight;

	public List<GameObject> planeObjects;
	public RectTransform cursor;

	public bool isFiring = false;

	public int scoreLocal = 0;
	public Text scoreText;

	private void Awake() {
	}

	private void Start () {
		spawnablePrefabs = new Dictionary<string, GameObject>();
		spawnablePrefabs.Add ("Body", netBody);
		spawnablePrefabs.Add ("Elevator", netEl);
		spawnablePrefabs.Add ("Propellor", netProp);
		spawnablePrefabs.Add ("Rudder", netRudder);
		spawnablePrefabs.Add ("Wing", netWing);
		spawnablePrefabs.Add ("Bullet", netBullet);

		playerMarkers = new Dictionary<GameObject, GameObject>();
		shooterMarkers = new Dictionary<GameObject, GameObject>();

		// Respawn walks this list to reattach and relayer every plane part.
		planeObjects = new List<GameObject>();	
		planeObjects.Add (body.gameObject);
		planeObjects.Add (rudder.gameObject);
		planeObjects.Add (wing.gameObject);
		planeObjects.Add (propellorTR.gameObject);
		planeObjects.Add (eL.gameObject);

		sC = this.gameObject.GetComponent<ServerController> ();

		if (isLocalPlayer) {
			// The panel size is multiplied by its x scale so it can be compared with projected
			// marker coordinates.
			RectTransform canvasRT = parentPanel.GetComponent<RectTransform> ();
			canvasScale = canvasRT.localScale.x;
			canvasHeight = canvasRT.rect.height * canvasScale;
			canvasWidth = canvasRT.rect.width * canvasScale;
			initYaw = yawMult;
			initPitch = pitchMult;
			initRoll = rollMult;
			initThrottle = throttleMultiplier;
			initLift = liftMultiplier;
			rb = GetComponent<Rigidbody> ();
			StartPosRot ();
			// Fills speeds here so that Update can read speeds[0] even if it runs before the first
			// FixedUpdate.
			locVel = transform.InverseTransformDirection (rb.velocity);
			speeds = new float[] { locVel.x, locVel.y, locVel.z };
			forwardSpeed = speeds [0];
			throttleText.text = throttle.ToString ();
			gameObject.tag = "LocalPlayer";
			sC.UpdatePlayerSettings(new ServerController.PlayerStatList {playerID = sC.netId, isAlive = true, eA = true, rA = true, bA = true, wA = true, pA = true, score = 0});
		} else {
			// Only the owning client keeps this plane's camera and audio listener, so each client
			// has one active view.
			cameraController.gameObject.GetComponent<Camera>().enabled = false;
			cameraController.gameObject.GetComponent<AudioListener>().enabled = false;
			gameObject.tag = "NonLocalPlayer";
		}
	}

	private void Update () {
		if (isLocalPlayer) {
			forwardSpeed = speeds[0];
			if (!cameraController.isCrashed) {
				// The propeller spins only while it is still a child of the plane. Spin per frame
				// is throttle*1.13+20 degrees, so throttle 50 gives 76.5 degrees.
				if (propellorTR.parent == transform) {
					propellorTR.Rotate (Vector3.forward * (throttle * 1.13f + 20f), Space.Self);
				}
					
				// Reset every frame, so a released key stops applying its force.
				pitchForce = 0f;
				rollForce = 0f;
				yawForce = 0f;

				if (Input.GetKeyDown (KeyCode.UpArrow) && throttle < 100) {
					throttle += 10;
					throttleText.text = throttle.ToString ();
				}
				else if (Input.GetKeyDown (KeyCode.DownArrow) && throttle > 0) {
					throttle -= 10;
					throttleText.text = throttle.ToString ();
				}

				// W is checked first, so it wins if W and S are both held. The elevator mesh shows
				// the current input.
				if (Input.GetKey (KeyCode.W)) {
					pitchForce = -1f;
					eL.mesh = elDown;
				} else if (Input.GetKey (KeyCode.S)) {
					pitchForce = 1f;
					eL.mesh = elUp;
				} else {
					eL.mesh = elNeutral;
				}
					
				if (Input.GetKey (KeyCode.A)) {
					rollForce = 1f;
					wing.mesh = wLeft;
				} else if (Input.GetKey (KeyCode.D)) {
					rollForce = -1f;
					wing.mesh = wRight;
				} else {
					wing.mesh = wNeutral;
				}

				// Yaw also adds a little roll in the same sense. For example, A plus Q gives a
				// roll input of 1-0.1=0.9.
				if (Input.GetKey (KeyCode.Q)) {
					yawForce = -1f;
					rollForce = rollForce - 0.1f;
					rudder.mesh = rLeft;
				} else if (Input.GetKey (KeyCode.E)) {
					yawForce = 1f;
					rollForce = rollForce + 0.1f;
					rudder.mesh = rRight;
				} else {
					rudder.mesh = rNeutral;
				}
					
				// Firing turns on when the right mouse button or Space is pressed and off when
				// either is released.
				if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Space)) {
					SetFiring (true);
				} else if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Space)) {
					SetFiring (false);
				}

				// Limits the fire rate. fireBrake is set to 0 here and FixedUpdate adds one per
				// step, so with frameFireBrake 5 a volley fires at most every 5 physics steps.
				if (isFiring && fireBrake >= frameFireBrake) {
					CmdSpawnBullets (this.gameObject, speeds[0], rb.angularVelocity, Time.time, this.netId);
					fireBrake = 0f;
				}
			}

			// These HUD texts keep updating after a crash.
			speedText.text = Mathf.RoundToInt (speeds [0]).ToString ();
			scoreText.text = scoreLocal.ToString ();

			float yPos = transform.position.y;
			altitudeText.text = Mathf.RoundToInt (yPos).ToString ();
			// Altitude turns yellow from 500 and red from 550.
			if (yPos >= 550f) {
				altitudeText.color = Color.red;
			} else if (yPos >= 500f) {
				altitudeText.color = Color.yellow;
			} else {
				altitudeText.color = Color.white;
			}
			// Speed shows red at 15 or below, yellow from 15 to 20 and again from 80 up, and white
			// in between.
			if (forwardSpeed <= 15f) {
				speedText.color = Color.red;
			} else if (forwardSpeed <= 20f) {
				speedText.color = Color.yellow;
			} else if (forwardSpeed >= 80f) {
				speedText.color = Color.yellow;
			} else {
				speedText.color = Color.white;
			}
		}
	}

	private void FixedUpdate() {
		// Runs on every instance, but only the local one fires.
		if (fireBrake < frameFireBrake) {
			fireBrake++;
		}

		if (isLocalPlayer) {
			locVel = transform.InverseTransformDirection (rb.velocity);
			speeds = new float[] { locVel.x, locVel.y, locVel.z };
			if (!cameraController.isCrashed) {

				MarkPlayers ();

				// Thrust acts along local x and gets weaker with height through ElevationLosses.
				float[] forces = new float[] { throttle * throttleMultiplier * ElevationLosses (transform.position.y, 8f), 0f, 0f };
				float[] drags = new float[] { xDrag, yDrag, zDrag };
				// Drag on each axis is v squared times that axis's coefficient, applied against
				// the sign of v. For the side and vertical axes, losses times that drag is also
				// added to the forward force.
				for (int i = 0; i <= 2; i++) {
					float localDrag = speeds [i] * speeds [i] * drags [i];
					if (i != 0) {
						forces [i] += -localDrag * Mathf.Sign (speeds [i]);
						forces [0] += localDrag * losses;
					} else {
						forces [0] += -localDrag * Mathf.Sign (speeds [0]);
						// Lift is (signed forward drag minus stallSpeed) times liftMultiplier.
						// With the field defaults, a speed of 30 gives (0.9-5)*0.1 = -0.41. Lift
						// turns positive once v*v*xDrag passes stallSpeed, which is about 70.7.
						forces [1] += (Mathf.Sign (speeds [0]) * localDrag - stallSpeed) * liftMultiplier * ElevationLosses (transform.position.y, 8f);
					}
				}

				Vector3 localForce = new Vector3 (forces [0], forces [1], forces [2]);

				if (rudderGone) {
					// A random walk of up to 2 per physics step is added to the yaw torque.
					yawOffset = yawOffset + Random.Range(-2f, 2f);
				}

				if (wingGone) {
					// A world-space force applied 10 units ahead along the nose. Damage and stall
					// push the nose down, and a lost elevator pushes it up.
					rb.AddForceAtPosition (new Vector3 (0f, -0.1f, 0f), (transform.position + transform.TransformDirection (new Vector3 (10f, 0f, 0f))));
				}

				if (speeds [0] < stallSpeed) {
					rb.AddForceAtPosition (new Vector3 (0f, -0.01f, 0f), (transform.position + transform.TransformDirection (new Vector3 (10f, 0f, 0f))));
				}

				if (elGone) {
					rb.AddForceAtPosition (new Vector3 (0f, 0.05f, 0f), (transform.position + transform.TransformDirection (new Vector3 (10f, 0f, 0f))));
				}

				// Local x is roll, y is yaw and z is pitch. SpeedMultiplier makes control strength
				// depend on forward speed.
				Vector3 localRel = new Vector3 (rollForce * rollMult + rollOffset, yawForce * yawMult + yawOffset, pitchForce * pitchMult + pitchOffset) * Time.fixedDeltaTime * SpeedMultiplier (forwardSpeed);

				rb.AddRelativeTorque (localRel);
				rb.AddRelativeForce (localForce);
			}
		}
	}

	/// <summary>
	/// A logistic curve that falls with height and is centred at num*num*10. With num 8, height 0
	/// gives about 1.0, height 640 gives 0.5 and height 800 gives about 0.12.
	/// </summary>
	public float ElevationLosses(float height, float num) {
		return (1/(1 + Mathf.Exp(height/(num*10f)-num)));
	}

	public void Respawn() {
		Debug.Log ("new pos");
		if (isLocalPlayer) {
			cameraController.plane = this.gameObject;
			throttleMultiplier = initThrottle;
			liftMultiplier = initLift;
			pitchMult = initPitch;
			rollMult = initRoll;
			yawMult = initYaw;
			SetFiring (false);
			rudderGone = false;
			wingGone = false;
			elGone = false;
			pitchOffset = 0f;
			rollOffset = 0f;
			yawOffset = 0f;
			rb.mass = 1.5f;
			rb.drag = 0f;
			rb.angularDrag = 1.0f;
			rb.useGravity = true;
			rb.isKinematic = false;
			StartPosRot ();
		}
		// Runs on every instance, so all clients put the parts back on layer 8 and mark them
		// attached.
		foreach (GameObject part in planeObjects) {
			part.gameObject.layer = 8;
			part.GetComponent<PlaneCollisionController> ().isAttached = true;	
		}
		// Sends the current scoreLocal so the score carries over the respawn.
		sC.UpdatePlayerSettings(new ServerController.PlayerStatList {playerID = sC.netId, isAlive = true, eA = true, rA = true, bA = true, wA = true, pA = true, score = scoreLocal});
	}

	Vector3[] NewPos() {
		// The integer overload of Random.Range is used, so x and z fall in -1000..1999. The height
		// is 20 to 100 above the nearest terrain.
		Vector3 initPos = new Vector3 (Random.Range (-1000, 2000), 0, Random.Range (-1000, 2000));
		float minHeight = cameraController.GetClosestCurrentTerrain (initPos).SampleHeight (initPos);
		initPos.y = Random.Range (minHeight + 20f, minHeight + 100f);
		Vector3 initEuler = Vector3.zero;
		// Sets a yaw that points local x, the nose, at the world origin in the horizontal plane.
		// The 180-degree turn is needed for positive x because atan only covers half the circle.
		float eulerY = (Mathf.Atan (-initPos.z / initPos.x)) * 180 / Mathf.PI;
		if (initPos.x > 0) {
			eulerY = eulerY + 180f;
		}
		initEuler.y = eulerY;
		return new Vector3[] {initPos, initEuler};
	}

	/// <summary>
	/// Draws new poses until a 1000-unit ray along the nose hits nothing. The plane then gets 30
	/// units per second of forward speed and no spin.
	/// </summary>
	void StartPosRot() {
		if (isLocalPlayer) {
			Vector3[] newPos = NewPos();
			Vector3 rayDir = (Quaternion.Euler (newPos [1]) * Vector3.right);
			bool hitGround = Physics.Raycast (newPos [0], rayDir, 1000f);
			while (hitGround) {
				Debug.Log ("HIT!");
				newPos = NewPos ();
				rayDir = (Quaternion.Euler (newPos [1]) * Vector3.right);
				hitGround = Physics.Raycast (newPos [0], rayDir, 1000f);
			}
			transform.position = newPos [0];
			transform.eulerAngles = newPos [1];
			rb.velocity = transform.right * 30f;
			rb.angularVelocity = Vector3.zero;
		}
	}

	[Command]
	public void CmdSpawnObjects(string oSpawn, Vector3 pos, Quaternion rot, bool isBody, GameObject planePlayer) {
		GameObject spawnedObj;
		spawnedObj = Instantiate (spawnablePrefabs[oSpawn], pos, rot);
		NetworkPartController spawn = spawnedObj.GetComponent<NetworkPartController> ();
		spawn.parentNetID = this.netId;
		spawn.planeController = this;
		NetworkServer.SpawnWithClientAuthority (spawnedObj, planePlayer);
		Rigidbody rbSpawn = spawnedObj.GetComponent<Rigidbody> ();
		rbSpawn.velocity = rb.velocity;
		rbSpawn.angularVelocity = rb.angularVelocity;
		if (isBody) {
			cameraController.plane = spawnedObj;
		}
	}

	[Command]
	public void CmdSpawnBullets(GameObject plane, float speed, Vector3 rVel, float calledTime, NetworkInstanceId senderID) {
		// leadTime is 0, so speed does not shift the muzzle points. There are four points 10 units
		// ahead, two at plus and minus 2 sideways and two at plus and minus 1 vertically.
		float leadTime = 0f;
		Vector3[] bulPos = { new Vector3(10f + speed * leadTime, 0f, 2f), 
			new Vector3(10f + speed * leadTime, 0f, -2f), 
			new Vector3(10f + speed * leadTime, 1f, 0f),
			new Vector3(10f + speed * leadTime, -1f, 0f)};
		Vector3[] bulRot = {new Vector3(0f, -2f, 0f),
			new Vector3(0f, 2f, 0f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, -1f)};
		
		for (int i = 0; i < 4; i++) {
			GameObject bullet;
			BulletController bullCont;
			bullet = Instantiate (spawnablePrefabs["Bullet"]);
			bullCont = bullet.GetComponent<BulletController> ();
			PlaneController pC = plane.GetComponent<PlaneController> ();
			bullCont.planeController = pC;
			bullCont.senderID = senderID;
			bullCont.position = bulPos[i];
			// Each rotation is divided by 5, so (0,-2,0) becomes (0,-0.4,0).
			bullCont.rotation = bulRot[i] / 5;
			// Bullets are parented to the firing plane and spawned under that plane's client
			// authority.
			bullet.transform.parent = plane.transform;
			NetworkServer.SpawnWithClientAuthority (bullet, plane);
		}
	}

	public void SetFiring(bool firing) {
		isFiring = firing;
	}

	public void MarkPlayers () {
		GameObject[] markerTargs = GameObject.FindGameObjectsWithTag ("NonLocalPlayer");
		// The cursor marks where a point 200 units ahead appears. Scaling by 5.55/200 matches the
		// per-depth projection used for the markers.
		Vector3 aimPoint = cameraController.transform.InverseTransformPoint (transform.position + transform.TransformDirection (200f, 0f, 0f));
		aimPoint = (aimPoint * 5.55f) / 200f;
		Vector2 cursorPos = new Vector2 (aimPoint.x, aimPoint.y) / canvasScale;
		cursor.localPosition = cursorPos;
		// Markers whose object no longer carries the NonLocalPlayer tag are destroyed.
		List<GameObject> toBeRemoved = new List<GameObject> ();
		foreach (KeyValuePair<GameObject,GameObject> entry in playerMarkers) {
			if (!markerTargs.Contains (entry.Key)) {
				toBeRemoved.Add (entry.Key);
			}
		}

		foreach (GameObject targ in toBeRemoved) {
			Destroy (playerMarkers [targ]);
			playerMarkers.Remove (targ);
		}

		List<GameObject> shooterToBeRemoved = new List<GameObject> ();
		foreach (KeyValuePair<GameObject,GameObject> entry in shooterMarkers) {
			if (!markerTargs.Contains (entry.Key)) {
				shooterToBeRemoved.Add (entry.Key);
			}
		}

		foreach (GameObject s_targ in shooterToBeRemoved) {
			Destroy (shooterMarkers [s_targ]);
			shooterMarkers.Remove (s_targ);
		}


		foreach (GameObject targ in markerTargs) {
			Vector3 targVel;
			targVel = default(Vector3);
			PlaneController targPC = null;
			// Non-plane targets have no PlaneController, so reading rb throws. The catch then
			// takes the velocity from NetworkTargetController, and targPC stays null.
			try {
				targPC = targ.GetComponent<PlaneController>();
				targVel = targPC.rb.velocity;
			} catch {
				targVel = targ.GetComponent<NetworkTargetController> ().rb.velocity;
			}
			// estimated travel time
			float timeToHit = Mathf.Abs(Vector3.Magnitude (transform.position - targ.transform.position)) / (1000 + speeds [0]);
			// screen position
			Vector3 screenPoint = cameraController.transform.InverseTransformPoint (targ.transform.position);
			// screen velocity
			Vector3 velocityPoint = cameraController.transform.InverseTransformPoint (targ.transform.position + targVel * timeToHit);

			// Divides by depth to project. For example, a point at (10,5,100) maps to
			// (0.555,0.2775,5.55).
			screenPoint = (screenPoint * 5.55f) / Mathf.Abs(screenPoint.z);
			velocityPoint = (velocityPoint * 5.55f) / Mathf.Abs(velocityPoint.z);

			// A marker is shown only for targets in front of the camera and inside the panel
			// bounds.
			if (screenPoint.z > 0 && Mathf.Abs(screenPoint.x) <= canvasWidth && Mathf.Abs(screenPoint.y) <= canvasHeight ) {
				Vector2 realScreenPoint = new Vector2 (screenPoint.x / canvasScale, screenPoint.y / canvasScale);
				Vector2 realVelocityPoint = new Vector2 (velocityPoint.x / canvasScale, velocityPoint.y / canvasScale);
				if (!playerMarkers.ContainsKey (targ)) {
					GameObject marker = new GameObject();
					Image markerImage = marker.AddComponent<Image> ();
					markerImage.sprite = markerImg;
					RectTransform markerRT = marker.GetComponent<RectTransform> ();
					markerRT.SetParent (parentPanel.transform);
					markerRT.localPosition = new Vector3 (realScreenPoint.x, realScreenPoint.y, 0f);
					markerRT.localEulerAngles = Vector3.zero;
					markerRT.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
					// Targets on layer 11 use their own sprites at half size.
					if (targ.gameObject.layer == 11) {
						markerImage.sprite = targetMarkerImg;
						markerRT.localScale = new Vector3 (0.1f, 0.1f, 0.1f);
					}
					marker.SetActive (true);
					playerMarkers.Add (targ, marker);

					GameObject velMarker = new GameObject ();
					Image velMarkerImage = velMarker.AddComponent<Image> ();
					velMarkerImage.sprite = shootMarkerImg;
					RectTransform velMarkerRT = velMarker.GetComponent<RectTransform> ();
					velMarkerRT.SetParent (parentPanel.transform);
					velMarkerRT.localPosition = new Vector3 (realVelocityPoint.x, realVelocityPoint.y, 0f);
					velMarkerRT.localEulerAngles = Vector3.zero;
					velMarkerRT.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
					if (targ.gameObject.layer == 11) {
						velMarkerImage.sprite = targetShootMarkerImg;
						velMarkerRT.localScale = new Vector3 (0.1f, 0.1f, 0.1f);
					}
					velMarker.SetActive(true);
					shooterMarkers.Add (targ, velMarker);

				} else {
					playerMarkers [targ].SetActive(true);
					shooterMarkers [targ].SetActive (true);
					RectTransform markerRT = playerMarkers [targ].GetComponent<RectTransform> ();
					markerRT.localPosition = new Vector3 (realScreenPoint.x, realScreenPoint.y, 0f);
					markerRT.localEulerAngles = Vector3.zero;

					RectTransform velMarkerRT = shooterMarkers [targ].GetComponent<RectTransform> ();
					Vector3 vmrtPos = velMarkerRT.localPosition;
					// Moves the lead marker halfway from its old spot to the new one each step.
					// For example, an old x of 40 and a new x of 20 gives 30.
					velMarkerRT.localPosition = new Vector3 (vmrtPos.x + realVelocityPoint.x, vmrtPos.y + realVelocityPoint.y, 0f) / 2;
					velMarkerRT.localEulerAngles = Vector3.zero;
				}

				// targPC is null for non-plane targets, so the exception is swallowed and only
				// dead planes are hidden.
				try {
					if (!targPC.isAlive) {
						playerMarkers [targ].SetActive (false);
						shooterMarkers [targ].SetActive (false);
					}
				} catch {
				}

			}
			else {
				// Markers for targets off screen or behind the camera are hidden, not destroyed.
				if (playerMarkers.ContainsKey (targ)) {
					playerMarkers [targ].SetActive (false);
					shooterMarkers [targ].SetActive (false);
				}
			}
		}
	}

	/// <summary>
	/// The destroy is done directly on the server and sent as a Command from a client.
	/// </summary>
	public void DestroyObjectFunc(GameObject _obj) {
		if (isServer) {
			DestroyObject (_obj);
		} else {
			CmdDestroyObject (_obj);
		}
	}
		
	public void DestroyObject(GameObject _obj) {
		NetworkServer.Destroy (_obj);
	}

	[Command]
	private void CmdDestroyObject(GameObject obj) {
		DestroyObject (obj);
	}
		
	/// <summary>
	/// A piecewise scale factor for speed. At 0 or below it is negative, for example about -0.88 at
	/// -20. Up to 37 it rises from about 0.05 to 0.998, passing 0.5 at 12. Above 37 it falls back,
	/// reaching 0.5 at 120 and about 0.007 at 130.
	/// </summary>
	private float SpeedMultiplier(float speed) {
		float output = 0f;
		if (speed <= 0f) {
			output = -1f/(1f+Mathf.Exp(speed/4f + 3f));
		} else if (speed <= 37f) {
			output = 1f/(1f+Mathf.Exp(-speed/4f + 3f));
		} else if (speed > 37f) {
			output = 1f/(1f + Mathf.Exp(speed/2f-60f));
		}
		return output;
	}
		
	/// <summary>
	/// The client sends its own scoreLocal and the server adds num to it. scoreLocal itself is not
	/// changed here.
	/// </summary>
	public void AddScore(int num, NetworkInstanceId id) {
		if (isServer) {
			ChangeScore (num, id, scoreLocal);
		} else {
			CmdAddScore (num, id, scoreLocal);
		}
	}

	[Command] 
	void CmdAddScore(int num, NetworkInstanceId id, int cScore) {
		ChangeScore (num, id, cScore);
	}

	void ChangeScore(int num, NetworkInstanceId id, int cScore) {
		// Reports the player as alive with all parts attached and a score of cScore+num.
		sC.UpdatePlayerSettings (new ServerController.PlayerStatList{ playerID = sC.netId, isAlive = true, eA = true, rA = true, bA = true, wA = true, pA = true, score = cScore + num });
	}

}
