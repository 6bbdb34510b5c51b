// Stands in for UNet (UnityEngine.Networking) on the one host that runs here: a [Command] or [ClientRpc] runs where it is called.
namespace UnityEngine.Networking
{
	public class SyncVarAttribute : Attribute { }
	public class CommandAttribute : Attribute { }
	public class ClientRpcAttribute : Attribute { }

	public record struct NetworkInstanceId(uint Value);

	public class NetworkBehaviour : MonoBehaviour
	{
		// set by the host's part and by NetworkServer
		public bool isServer, isLocalPlayer, hasAuthority;
		public NetworkInstanceId netId;
	}

	public class NetworkManager : MonoBehaviour
	{
		public int networkPort = 7777;
	}

	public static class NetworkServer
	{
		static uint lastId;

		public static void Spawn(GameObject obj) => Give(obj, true);

		// the object's authority is the player's: on this host, only the local player's
		public static void SpawnWithClientAuthority(GameObject obj, GameObject player) => Give(obj, player.GetComponent<NetworkBehaviour>().isLocalPlayer);

		static void Give(GameObject obj, bool authority)
		{
			NetworkInstanceId id = new NetworkInstanceId(++lastId);
			foreach (NetworkBehaviour b in obj.GetComponentsInChildren<NetworkBehaviour>())
			{
				b.netId = id;
				b.isServer = true;
				b.hasAuthority = authority;
			}
		}

		public static void Destroy(GameObject obj) => Object.Destroy(obj);
	}
}
