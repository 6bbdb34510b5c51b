using UnityEngine;
using UnityEngine.Networking;

// On each player beside its PlaneController: hands a player's stats to every client, where they reach its PlaneController.
public class ServerController : NetworkBehaviour
{
	public struct PlayerStatList
	{
		public NetworkInstanceId playerID;
		public bool isAlive;
		//Elevator, Rudder, Body, Wing and Propellor attached
		public bool eA, rA, bA, wA, pA;
		public int score;
	}

	public void UpdatePlayerSettings(PlayerStatList stats)
	{
		if (isServer)
		{
			RpcUpdatePlayerSettings(stats);
		}
		else
		{
			CmdUpdatePlayerSettings(stats);
		}
	}

	[Command]
	void CmdUpdatePlayerSettings(PlayerStatList stats)
	{
		RpcUpdatePlayerSettings(stats);
	}

	[ClientRpc]
	void RpcUpdatePlayerSettings(PlayerStatList stats)
	{
		PlaneController pC = GetComponent<PlaneController>();
		pC.scoreLocal = stats.score;
		pC.isAlive = stats.isAlive;
		pC.eL.gameObject.SetActive(stats.eA);
		pC.rudder.gameObject.SetActive(stats.rA);
		pC.body.gameObject.SetActive(stats.bA);
		pC.wing.gameObject.SetActive(stats.wA);
		pC.propellorTR.gameObject.SetActive(stats.pA);
	}
}
