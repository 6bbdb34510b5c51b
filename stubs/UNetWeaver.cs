// Stands in for UNet's weaver, which at build time gives each [SyncVar] field a Network<field> setter that the scripts call.
// Here the setter sets the field; this file is compiled into Assembly-CSharp.
using UnityEngine;
using UnityEngine.Networking;

public static class UNetWeaver
{
	extension(BulletController bullet)
	{
		public NetworkInstanceId NetworksenderID { set { bullet.senderID = value; } }
		public Vector3 Networkposition { set { bullet.position = value; } }
		public Vector3 Networkrotation { set { bullet.rotation = value; } }
	}
}
