/*
 * Moves a spawned target each physics step with a small random turn and a forward push, and
 * destroys it after 120 seconds.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

public class NetworkTargetController : NetworkBehaviour
{
	public Rigidbody rb;
	public Vector3 movementForce = new Vector3(30, 0, 0);
	Vector3 rotForce;
	public GameNetworkController gameNetworkController;
	// Use this for initialization
	void Start()
	{
		rotForce = new Vector3(0, Random.Range(-0.01f, 0.01f), 0);
		rb = GetComponent<Rigidbody>();
		StartCoroutine(TimeDestroy());
	}

	void FixedUpdate()
	{
		rb.AddTorque(rotForce);
		// VelocityChange ignores mass, so each FixedUpdate adds 30 units per second along the
		// local x axis.
		rb.AddRelativeForce(movementForce, ForceMode.VelocityChange);
	}

	void OnCollisionEnter(Collision other)
	{
		//No logic here since in bullet
	}

	IEnumerator TimeDestroy()
	{
		yield return new WaitForSeconds(120);
		gameNetworkController.DestroyObject(this.gameObject);
	}
}
