/*
 * Spawns targets and destroys networked objects. On the server, Start runs an endless coroutine
 * that spawns a targetObject every 10 seconds. DestroyObjectFunc destroys directly on the server,
 * or sends a Command from a client, so NetworkServer.Destroy runs on the server.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

public class GameNetworkController : NetworkBehaviour
{
	public GameObject targetObject;

	// Use this for initialization
	void Start()
	{
		if (isServer)
		{
			StartCoroutine(SpawnObjects());
		}
		//Spawn objects every so often
		//Spawn in if we are server
	}

	// Update is called once per frame
	void Update()
	{
		
	}

	public void DestroyObjectFunc(GameObject obj)
	{
		if (isServer)
		{
			DestroyObject(obj);
		}
		else
		{
			// A client cannot call NetworkServer.Destroy, so the request goes to the server as a
			// Command.
			CmdDestroyObject(obj);
		}
	}

	public void DestroyObject(GameObject obj)
	{
		NetworkServer.Destroy(obj);
	}

	[Command]
	void CmdDestroyObject(GameObject obj)
	{
		DestroyObject(obj);
	}

	IEnumerator SpawnObjects()
	{
		while (true)
		{
			#region Generate random position
			// The integer Random.Range gives x and z from 0 to 999 inclusive, with the height
			// fixed at 1000.
			Vector3 randomPos = new Vector3(
				Random.Range(0, 1000),
				1000,
				Random.Range(0, 1000));
			#endregion

			#region Instantiate random object
			GameObject instantiatedObject = Instantiate(targetObject);
			instantiatedObject.transform.position = randomPos;
			instantiatedObject.transform.eulerAngles = new Vector3(
				0,
				Random.Range(0, 360),
				0);
			NetworkServer.Spawn(instantiatedObject);

			// The reference is set after Spawn, so only the server's copy of the target holds it.
			instantiatedObject.GetComponent<NetworkTargetController>().gameNetworkController = this;
			#endregion
			yield return new WaitForSeconds(10f);
		}
	}
}
