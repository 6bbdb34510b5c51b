// The start: does Unity's part and no more. It builds the scene that the game's scene and prefabs would hold, runs the frame loop,
// and stands in for the keyboard, the physics' collisions, the reset button and the port field. One line of standard input a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Build makes the scene once and keeps the two players and the room controller here. Run reads
/// them on every input line, so Build must come before any Run.
/// </summary>
public static class Scene
{
	public static PlaneController plane, remote;
	public static NetworkRoomController room;

	public static void Build()
	{
		PlayerLoop.Clear();
		// x and z each take -1000, 0 and 1000, giving a three by three grid of tiles, each
		// covering from its position to its position plus size, so the grid spans -1000 to 2000 on
		// both axes. For height, (0, -1000) has |x + z| = 1000 and lies at 0, while (1000, 1000)
		// has 2000 and stands at 60.
		for (int x = -1000; x <= 1000; x += 1000)
		{
			for (int z = -1000; z <= 1000; z += 1000)
			{
				Vector3 at = new Vector3(x, 0f, z);
				Terrain tile = new GameObject(x == 0 && z == 0 ? "Terrain" : "Terrain_" + at).AddComponent<Terrain>();
				tile.transform.position = at;
				tile.size = 1000f;
				// every other tile stands higher, for respawning to avoid
				tile.height = Math.Abs(x + z) == 1000 ? 0f : 60f;
			}
		}
		GameObject manager = new GameObject("NetworkManager");
		manager.AddComponent<NetworkManager>();
		room = manager.AddComponent<NetworkRoomController>();
		room.portEntry = manager.AddComponent<InputField>();

		// the prefabs: under an inactive holder, so that only their copies are in play
		Transform prefabs = new GameObject("Prefabs").transform;
		// Live skips objects under an inactive parent, so the prefabs get no Start, Update,
		// physics or lookup. Their copies have no parent and carry the "(Clone)" suffix that
		// Debris strips.
		prefabs.gameObject.SetActive(false);
		GameObject target = Child("Target", prefabs, 11);
		target.tag = "NonLocalPlayer";
		Rigidbody targetRb = target.AddComponent<Rigidbody>();
		targetRb.useGravity = false;
		targetRb.drag = 10f;
		target.AddComponent<NetworkTargetController>();
		Dictionary<string, GameObject> debris = new Dictionary<string, GameObject>();
		foreach (string part in new[] { "Body", "Elevator", "Rudder", "Wing", "Propellor" })
		{
			debris[part] = Child(part, prefabs, 10);
			debris[part].AddComponent<Rigidbody>();
			debris[part].AddComponent<NetworkPartController>().waitForCollisions = 2f;
		}
		GameObject bullet = Child("Bullet", prefabs, 9);
		bullet.AddComponent<Rigidbody>();
		bullet.AddComponent<BulletController>();

		GameNetworkController game = new GameObject("GameNetworkController").AddComponent<GameNetworkController>();
		game.targetObject = target;
		NetworkServer.Spawn(game.gameObject);
		plane = Player("Plane", true, debris, bullet);
		remote = Player("Remote", false, debris, bullet);
		// One frame runs every script's Start. Only then is the remote set 300 units along the
		// plane's right, facing as the plane does.
		PlayerLoop.Frame();
		remote.transform.position = plane.transform.position + plane.transform.right * 300f;
		remote.transform.rotation = plane.transform.rotation;
	}

	static GameObject Child(string name, Transform parent, int layer = 0)
	{
		GameObject o = new GameObject(name) { layer = layer };
		o.transform.parent = parent;
		return o;
	}

	static PlaneController Player(string name, bool local, Dictionary<string, GameObject> debris, GameObject bullet)
	{
		GameObject root = new GameObject(name);
		PlaneController pc = root.AddComponent<PlaneController>();
		pc.rb = root.AddComponent<Rigidbody>();
		pc.rb.mass = 1.5f;
		pc.rb.angularDrag = 1f;
		// another client's player is moved by its own client, not by this host's physics
		pc.rb.isKinematic = !local;
		// Both components get the same flag, so whichever NetworkBehaviour
		// SpawnWithClientAuthority finds first on the root, only the local player is given
		// authority.
		pc.isLocalPlayer = root.AddComponent<ServerController>().isLocalPlayer = local;
		pc.bulletForce = new Vector3(1000f, 0f, 0f);

		GameObject camera = Child("Main Camera", root.transform);
		camera.transform.localPosition = new Vector3(-15f, 5f, 0f);
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		pc.cameraController = camera.AddComponent<CameraController>();
		pc.cameraController.plane = root;
		pc.cameraController.planeController = pc;
		// Each plane part is a child on layer 8 whose PlaneCollisionController reports to this
		// player's camera controller, and the caller keeps its MeshFilter.
		MeshFilter Part(string part)
		{
			GameObject o = Child(part, root.transform, 8);
			o.AddComponent<PlaneCollisionController>().cam = pc.cameraController;
			return o.AddComponent<MeshFilter>();
		}
		pc.body = Part("Body");
		pc.eL = Part("Elevator");
		pc.rudder = Part("Rudder");
		pc.wing = Part("Wing");
		pc.propellorTR = Part("Propellor").transform;

		RectTransform canvas = new GameObject("Canvas").AddComponent<RectTransform>();
		canvas.parent = root.transform;
		canvas.rect = new Rect { width = 1600f, height = 900f };
		canvas.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		pc.parentPanel = canvas.gameObject;
		pc.speedText = Child("Speed", canvas).AddComponent<Text>();
		pc.throttleText = Child("Throttle", canvas).AddComponent<Text>();
		pc.altitudeText = Child("Altitude", canvas).AddComponent<Text>();
		pc.scoreText = Child("Score", canvas).AddComponent<Text>();
		pc.cursor = new GameObject("Cursor").AddComponent<RectTransform>();
		pc.cursor.parent = canvas;

		// blank placeholders for the meshes and sprites
		foreach (FieldInfo f in typeof(PlaneController).GetFields())
		{
			// Every public field of type Mesh or Sprite gets a new empty object named after the
			// field, so no such field is left null.
			if (f.FieldType == typeof(Mesh) || f.FieldType == typeof(Sprite))
			{
				Object art = (Object)Activator.CreateInstance(f.FieldType);
				art.name = f.Name;
				f.SetValue(pc, art);
			}
		}
		pc.netBody = debris["Body"];
		pc.netEl = debris["Elevator"];
		pc.netRudder = debris["Rudder"];
		pc.netWing = debris["Wing"];
		pc.netProp = debris["Propellor"];
		pc.netBullet = bullet;
		NetworkServer.SpawnWithClientAuthority(root, root);
		return pc;
	}

	// a path such as Plane/Wing, or the start of a name such as Bullet or Terrain
	static GameObject Find(string path)
	{
		// The first name is matched as a prefix against active transforms in scene order, and each
		// later name exactly against the current transform's children. A name with no match throws
		// from First. For example, Plane/Wing finds the local plane's root, made before Remote,
		// and then its Wing child.
		string[] names = path.Split('/');
		Transform t = Object.FindObjectsOfType<Transform>().First(o => o.name.StartsWith(names[0]));
		foreach (string name in names.Skip(1))
		{
			t = t.Cast<Transform>().First(c => c.name == name);
		}
		return t.gameObject;
	}

	/// <summary>
	/// Marks red and yellow text; any other colour, white by default, adds nothing.
	/// </summary>
	static string Show(Text t) => t.text + (t.color == Color.red ? " (red)" : t.color == Color.yellow ? " (yellow)" : "");

	static string Debris() => string.Join(",", Object.FindObjectsOfType<NetworkPartController>().Select(c => c.name.Replace("(Clone)", "")));

	// keys held (a leading number repeats the frame), or hit A B, reset, port N; then the HUD and what is in play
	public static string Run(string line)
	{
		// A leading number is taken as the frame count and dropped: "20 W UpArrow" holds W and
		// UpArrow for 20 frames, while "W" alone runs one frame.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (!(words.Length > 0 && int.TryParse(words[0], out int frames)))
		{
			frames = 1;
		}
		else
		{
			words = words[1..];
		}
		string port = "";
		// A command acts once, before the frames, and empties the word list, so those frames run
		// with no key held: "10 reset" resets and then runs ten idle frames.
		switch (words.FirstOrDefault())
		{
			case "hit":
				PlayerLoop.Collide(Find(words[1]), Find(words[2]));
				words = [];
				break;
			case "reset":
				plane.cameraController.ResetClicked();
				words = [];
				break;
			case "port":
				room.portEntry.text = words[1];
				room.PortValueChanged();
				// The port reported is the manager's after PortValueChanged has read the field's
				// text.
				port = " port " + room.networkManager.networkPort;
				words = [];
				break;
		}
		// Key names must match KeyCode members exactly, case included, such as W, Space or Mouse0.
		KeyCode[] keys = words.Select(Enum.Parse<KeyCode>).ToArray();
		for (int i = 0; i < frames; i++)
		{
			PlayerLoop.Frame(keys);
		}
		// GetComponentsInChildren also returns inactive images, so only those active in the
		// hierarchy are counted as markers.
		int markers = plane.parentPanel.GetComponentsInChildren<Image>().Count(i => i.gameObject.activeInHierarchy);
		return $"speed {Show(plane.speedText)} throttle {Show(plane.throttleText)} altitude {Show(plane.altitudeText)} score {Show(plane.scoreText)}"
			+ $" markers {markers} bullets {Object.FindObjectsOfType<BulletController>().Length}"
			+ $" targets {Object.FindObjectsOfType<NetworkTargetController>().Length} debris [{Debris()}]"
			+ (plane.cameraController.isCrashed ? " crashed" : "") + port;
	}

	static void Main()
	{
		Build();
		// Each input line gives one output line, until standard input ends.
		for (string line; (line = Console.ReadLine()) != null;)
		{
			Console.WriteLine(Run(line));
		}
	}
}
