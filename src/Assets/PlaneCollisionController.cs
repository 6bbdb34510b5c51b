/*
 * Handles hits on each part of the local player's plane. At start, each part collects its sibling
 * parts by name. A qualifying hit detaches the part, weakens the PlaneController's flight
 * multipliers, asks it to spawn a network copy, and sends the attachment flags and score to the
 * ServerController. Losing "Body" stops the plane, detaches every remaining part, switches the
 * camera to crashed mode and reports death with 15 points taken off.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public class PlaneCollisionController : MonoBehaviour
{
	public PlaneController pC;
	public ServerController sC;
	public Vector3 rot;
	private Renderer renderer;
	private int health = 10;
	public CameraController cam;
	public GameObject networkReplace;
	public Dictionary<string, PlaneCollisionController> partControllersDict = new Dictionary<string, PlaneCollisionController>();
	public bool isAttached = true;
	public bool acceptCollisions = true;

	// Use this for initialization
	void Start()
	{
		rot = transform.localEulerAngles;
		pC = GetComponentInParent<PlaneController>();
		sC = GetComponentInParent<ServerController>();
		renderer = GetComponent<Renderer>();
		// Each part builds its own dictionary, including itself. Sibling names must be unique,
		// because Dictionary.Add throws on a duplicate key. The stats below also need Elevator,
		// Rudder, Body, Wing and Propellor entries.
		foreach (PlaneCollisionController pcc in transform.parent.gameObject.GetComponentsInChildren<PlaneCollisionController>())
		{
			partControllersDict.Add(pcc.transform.name, pcc);
		}
	}

	// Update is called once per frame
	void Update()
	{
		
	}

	void OnCollisionEnter(Collision other)
	{
		// Only the local player's plane processes hits, and a part that is already detached
		// ignores further ones.
		if (pC.isLocalPlayer && isAttached)
		{
			bool shouldProceed = true;
			// A layer 9 hit must carry a BulletController, and a layer 10 hit must carry a
			// NetworkPartController. Hits from the plane's own bullets are ignored. Its own
			// detached parts count only once their selfColliding flag is set.
			if (other.gameObject.layer != 10)
			{
				if (other.gameObject.layer == 9)
				{
					NetworkInstanceId ownNetID = pC.netId;
					if (other.gameObject.GetComponent<BulletController>().senderID == ownNetID)
					{
						shouldProceed = false;
					}
					else
					{
						shouldProceed = true;
					}
				}
				else
				{
					shouldProceed = true;
				}
			}
			else
			{
				NetworkPartController npc = other.gameObject.GetComponent<NetworkPartController>();
				if (npc.parentNetID != pC.netId)
				{
					shouldProceed = true;
				}
				else
				{
					if (npc.selfColliding)
					{
						shouldProceed = true;
					}
					else
					{
						shouldProceed = false;
						Debug.Log("Hit own object");
					}
				}
			}

			if (shouldProceed)
			{
				if(transform.name != "Body")
				{
					DestroyedNotBody();
					isAttached = false;
					#region Send stats to server controller
					// isAttached was set to false just above, so this part reports itself as
					// detached.
					ServerController.PlayerStatList playerStatList = new ServerController.PlayerStatList()
					{
						playerID = sC.netId,
						isAlive = true,
						eA = partControllersDict["Elevator"].isAttached,
						rA = partControllersDict["Rudder"].isAttached,
						bA = partControllersDict["Body"].isAttached,
						wA = partControllersDict["Wing"].isAttached,
						pA = partControllersDict["Propellor"].isAttached,
						score = pC.scoreLocal
					};
					sC.UpdatePlayerSettings(playerStatList);
					#endregion
				}
				else
				{
					DestroyedBody();
					isAttached = false;

					#region Send stats to server controller
					ServerController.PlayerStatList playerStatList = new ServerController.PlayerStatList()
					{
						playerID = sC.netId,
						isAlive = false,
						eA = false,
						rA = false,
						bA = false,
						wA = false,
						pA = false,
						score = pC.scoreLocal - 15
					};
					sC.UpdatePlayerSettings(playerStatList);
					#endregion
				}
			}
		}
	}

	private void DestroyedBody()
	{
		pC.throttleMultiplier = 0;
		pC.liftMultiplier = 0;
		pC.pitchMult = 0;
		pC.rollMult = 0;
		pC.yawMult = 0;
		pC.rb.isKinematic = true;
		cam.isCrashed = true;
		// Parts that are already detached are skipped, so each one runs DestroyedNotBody and
		// spawns its network copy only once.
		foreach (Transform child in transform.parent.transform)
		{
			if(child.name != "Body" && child.name != "Main Camera" && child.name != "Canvas")
			{
				PlaneCollisionController childPCC = child.GetComponent<PlaneCollisionController>();
				if (childPCC != null && childPCC.isAttached)
				{
					childPCC.isAttached = false;
					childPCC.DestroyedNotBody();
				}
			}
		}

		pC.CmdSpawnObjects(name, transform.position, transform.rotation, true, pC.gameObject);
		//Spawn everything here
	}

	private void DestroyedNotBody()
	{
		if (transform.name == "Elevator")
		{
			pC.elGone = true;
			// Example: a lift multiplier of 1 becomes 0.5 after the elevator is lost. Losing the
			// wing afterward divides it by 1000, giving 0.0005.
			pC.liftMultiplier = pC.liftMultiplier / 2;
			pC.pitchMult = 0;
		}
		else if (transform.name == "Propellor")
		{
			pC.throttleMultiplier = 0;
		}
		else if (transform.name == "Wing")
		{
			pC.wingGone = true;
			pC.liftMultiplier = pC.liftMultiplier / 1000;
			// Roll control is turned off and replaced by a random fixed offset between -100 and
			// 100.
			pC.rollOffset = Random.Range(-100f, 100f);
			pC.rollMult = 0;
		}
		else if (transform.name == "Rudder")
		{
			pC.rudderGone = true;
		}

		// Passing false marks a single detached part; DestroyedBody passes true for the body.
		pC.CmdSpawnObjects(name, transform.position, transform.rotation, false, pC.gameObject);
		//Spawn the detached one here
	}
}
