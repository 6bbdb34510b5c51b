/*
 * Fires a bullet from a plane and handles what it hits. On start the bullet finds the plane whose
 * netId matches the synced senderID, parents itself to that plane and applies the synced offsets.
 * It then launches with the plane's velocity plus bulletForce. On the authority copy, hits award
 * score through the plane's controller, spend bounces and destroy the bullet. A 10-second timer
 * removes it if nothing else does.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BulletController : NetworkBehaviour
{
	public int bouncesAllowed;
	public PlaneController planeController;
	Rigidbody rigidbody;
	[SyncVar]
	public Vector3 position;
	[SyncVar]
	public Vector3 rotation;
	[SyncVar]
	public NetworkInstanceId senderID;
	public GameNetworkController gameNetworkController;
	private bool isLocalObject;

	// Use this for initialization
	void Start()
	{
		rigidbody = gameObject.GetComponent<Rigidbody>();
		GameObject localPlayer = GameObject.FindGameObjectWithTag("LocalPlayer");

		// A tagged "LocalPlayer" object must exist here, and senderID must already hold its synced
		// value, because it decides which plane becomes the parent.
		if (localPlayer.GetComponent<PlaneController>().netId == senderID) //Bullet is local
		{
			transform.parent = localPlayer.transform;
			isLocalObject = true;
		}
		else //Bullet is not local
		{
			GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("NonLocalPlayer");
			foreach (GameObject go in gameObjects)
			{
				if (go.gameObject.layer == 11) continue; //"I'm checking not self"
				else if (go.gameObject.GetComponent<PlaneController>().netId == senderID)
				{
					// The parent chosen here is where the PlaneController below is read from.
					transform.parent = go.transform;
				}
			}
		}

		planeController = transform.parent.gameObject.GetComponent<PlaneController>();
		// Position and rotation are applied as local values, so they act as offsets from the
		// parent plane.
		transform.localPosition = position;
		transform.localEulerAngles = rotation;
		senderID = planeController.netId;

		rigidbody.velocity = planeController.rb.velocity;
		// bulletForce is turned from the plane's local axes into world space and added as an
		// instant velocity change, on top of the inherited plane velocity.
		rigidbody.AddForce(transform.TransformDirection(planeController.bulletForce), ForceMode.VelocityChange);

		if (hasAuthority)
		{
			StartCoroutine(TimeKill());
		}
	}

	// Update is called once per frame
	void Update()
	{
		
	}

	void OnCollisionEnter(Collision other)
	{
		if (hasAuthority)
		{
			if (other.gameObject.tag == "NonLocalPlayer")
			{
				planeController.AddScore(10, senderID);
				planeController.DestroyObjectFunc(other.gameObject);
			}
			else if (other.gameObject.layer == 8)
			{
				if (other.gameObject.GetComponent<PlaneCollisionController>().pC.netId != senderID)
				{
					planeController.AddScore(35, senderID);
				}
			}
			// Each hit while bouncesAllowed is above zero uses up one bounce. With 2 allowed, the
			// third hit destroys the bullet. Score is awarded on every hit, before this check.
			if (bouncesAllowed > 0)
			{
				bouncesAllowed -= 1;
				return;
			}
			planeController.DestroyObjectFunc(gameObject);
		}
	}

	IEnumerator TimeKill()
	{
		yield return new WaitForSeconds(10);
		planeController.DestroyObjectFunc(gameObject);
	}
}
