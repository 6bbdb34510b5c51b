/*
 * Represents a detached plane part. After waitForCollisions seconds it raises selfColliding. 100
 * seconds later it destroys itself across the network, either directly on the server or through a
 * Command.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

public class NetworkPartController : NetworkBehaviour
{
	public NetworkInstanceId parentNetID;
	public float waitForCollisions;
	public bool selfColliding = false;
	public PlaneController planeController;
	public GameNetworkController game;

	// Use this for initialization
	void Start()
	{
		StartCoroutine(CollisionWait());
	}

	// Update is called once per frame
	void Update()
	{
	
	}

	private void DestroyObjectGlobal(GameObject obj)
	{
		if (isServer)
		{
			DestroyObjectLocal(obj);
		}
		else
		{
			CmdDestroyObject(obj);
		}
	}

	private void DestroyObjectLocal(GameObject obj)
	{
		NetworkServer.Destroy(obj);
	}

	[Command]
	void CmdDestroyObject(GameObject obj)
	{
		DestroyObjectLocal(obj);
	}

	IEnumerator CollisionWait()
	{
		yield return new WaitForSeconds(waitForCollisions);
		// PlaneCollisionController reads this flag to ignore early contact between this part and
		// the plane given by parentNetID.
		selfColliding = true;
		yield return new WaitForSeconds(100f);
		DestroyObjectGlobal(this.gameObject);
	}
}
