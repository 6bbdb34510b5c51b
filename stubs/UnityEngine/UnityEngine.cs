// Stands in for the Unity engine (UnityEngine), which cannot run on these machines: the members the game's scripts and the start use,
// doing the plain work, with Unity's frame loop (PlayerLoop) and a plain physics step in place of the engine's.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 right => new Vector3(1f, 0f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static float Magnitude(Vector3 v) => MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
		internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public override string ToString() => FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})");
	}

	public record struct Vector2(float x, float y)
	{
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
	}

	// Unity's degrees, and its Euler order: z, then x, then y
	public record struct Quaternion(float x, float y, float z, float w)
	{
		internal static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
		internal Quaternion inverse => new Quaternion(-x, -y, -z, w);

		internal Quaternion normalized
		{
			get
			{
				float n = MathF.Sqrt(x * x + y * y + z * z + w * w);
				return new Quaternion(x / n, y / n, z / n, w / n);
			}
		}

		internal static Quaternion AngleAxis(float degrees, Vector3 axis)
		{
			float half = degrees * Mathf.PI / 360f, s = MathF.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
		}

		public static Quaternion Euler(Vector3 e) => AngleAxis(e.y, Vector3.up) * AngleAxis(e.x, Vector3.right) * AngleAxis(e.z, Vector3.forward);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		public Vector3 eulerAngles => new Vector3(
			Degrees(MathF.Asin(Math.Clamp(2f * (w * x - y * z), -1f, 1f))),
			Degrees(MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y))),
			Degrees(MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z))));

		static float Degrees(float radians) => (radians * 180f / Mathf.PI + 360f) % 360f;
	}

	public struct Rect
	{
		public float width, height;
	}

	public record struct Color(float r, float g, float b, float a = 1f)
	{
		public static Color red => new Color(1f, 0f, 0f);
		public static Color yellow => new Color(1f, 0.92f, 0.016f);
		public static Color white => new Color(1f, 1f, 1f);
	}

	public enum Space { Self }
	public enum ForceMode { Force, VelocityChange }
	public enum KeyCode { Space, A, D, E, Q, S, W, UpArrow, DownArrow, Mouse0, Mouse1 }

	public static class Mathf
	{
		public const float PI = MathF.PI;
		public static float Abs(float f) => MathF.Abs(f);
		public static float Exp(float power) => MathF.Exp(power);
		public static float Atan(float f) => MathF.Atan(f);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static int RoundToInt(float f) => (int)MathF.Round(f);
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static void InitState(int seed) => random = new System.Random(seed);
		public static int Range(int min, int max) => random.Next(min, max);
		/// <summary>
		/// The upper bound is never returned here, as NextDouble stays below 1, whereas Unity's
		/// float Range can return max as well.
		/// </summary>
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = held;

		internal static void Hold(IEnumerable<KeyCode> keys)
		{
			last = held;
			held = new HashSet<KeyCode>(keys);
		}

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
		public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && last.Contains(key);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
	}

	public static class Time
	{
		internal static int frames;
		public static float fixedDeltaTime => 0.02f;
		/// <summary>
		/// Time advances by exactly 0.02 per Frame call, and FixedUpdate runs once each frame. In
		/// Unity, time follows the clock and FixedUpdate may run zero or several times a frame.
		/// </summary>
		public static float time => frames * fixedDeltaTime;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; }

		public static implicit operator bool(Object o) => o is not null && !(o is Component c ? c.gameObject : o).destroyed;

		public static GameObject Instantiate(GameObject original) => Clone(original, null);

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = Clone(original, null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		// a copy of the object, its components with their fields as they are, and its children
		static GameObject Clone(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name) { tag = original.tag, layer = original.layer, active = original.active };
			copy.components.Clear();
			foreach (Component c in original.components)
			{
				// Components are copied field by field, so a field referring to an object inside
				// the original still refers to that original. Unity's Instantiate points such
				// references at the matching part of the copy.
				copy.Add((Component)c.MemberwiseClone());
			}
			copy.transform.children = new List<Transform>();
			copy.transform.parentField = parent;
			parent?.children.Add(copy.transform);
			foreach (Transform child in original.transform.children)
			{
				Clone(child.gameObject, copy.transform);
			}
			return copy;
		}

		public static void Destroy(Object obj)
		{
			// Only a GameObject can be destroyed here, and at once; a component passed in fails
			// the cast. Unity also destroys components and delays destruction until the end of the
			// frame.
			GameObject o = (GameObject)obj;
			o.transform.parent?.children.Remove(o.transform);
			foreach (GameObject part in o.GetComponentsInChildren<Transform>().Select(t => t.gameObject))
			{
				part.destroyed = true;
				PlayerLoop.scene.Remove(part);
			}
		}

		// the active components of type T in the scene
		public static T[] FindObjectsOfType<T>() where T : Component => PlayerLoop.Live().Select(o => o.GetComponent<T>()).Where(c => c != null).ToArray();
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true, below;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			PlayerLoop.scene.Add(this);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject => this;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) => active = value;

		public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

		internal Component Add(Component c)
		{
			// Unity's UI gives an image a RectTransform
			if (c is UI.Image && !(transform is RectTransform))
			{
				AddComponent<RectTransform>();
			}
			c.gameObject = this;
			if (c is MonoBehaviour b)
			{
				b.started = false;
			}
			if (c is Transform t)
			{
				components.Remove(transform);
				transform = t;
			}
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// Includes components on inactive children, whereas Unity's GetComponentsInChildren
		/// without its includeInactive argument skips them.
		/// </summary>
		public T[] GetComponentsInChildren<T>() => components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();

		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

		public static GameObject[] FindGameObjectsWithTag(string tag) => PlayerLoop.Live().Where(o => o.tag == tag).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine) => PlayerLoop.Resume(this, routine);
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentField;
		internal List<Transform> children = new List<Transform>();
		internal Quaternion localRotation = Quaternion.identity;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		public Transform parent { get => parentField; set => SetParent(value); }

		// keeps the world place
		public void SetParent(Transform p)
		{
			if (p == parentField)
			{
				return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			parentField?.children.Remove(this);
			parentField = p;
			p?.children.Add(this);
			position = pos;
			rotation = rot;
		}

		public Vector3 position
		{
			get => parentField == null ? localPosition : parentField.position + parentField.rotation * localPosition;
			set => localPosition = parentField == null ? value : parentField.rotation.inverse * (value - parentField.position);
		}

		public Quaternion rotation
		{
			get => parentField == null ? localRotation : parentField.rotation * localRotation;
			set => localRotation = parentField == null ? value : parentField.rotation.inverse * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);
		public Vector3 InverseTransformDirection(Vector3 direction) => rotation.inverse * direction;
		public Vector3 InverseTransformPoint(Vector3 point) => rotation.inverse * (point - position);

		public void Rotate(Vector3 eulers, Space relativeTo) => localRotation = localRotation * Quaternion.Euler(eulers);

		// forward towards the target, with no roll about it (its callers pass Vector3.up)
		public void LookAt(Transform target, Vector3 worldUp)
		{
			Vector3 f = target.position - position;
			float pitch = -MathF.Asin(f.y / Vector3.Magnitude(f)), yaw = MathF.Atan2(f.x, f.z);
			rotation = Quaternion.Euler(new Vector3(pitch, yaw, 0f) * (180f / Mathf.PI));
		}

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public Rect rect;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public float mass = 1f, drag, angularDrag = 0.05f;
		public bool useGravity = true, isKinematic;
		internal Vector3 force, torque;

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.VelocityChange)
			{
				velocity += f;
			}
			else
			{
				force += f;
			}
		}

		public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * f, mode);
		public void AddTorque(Vector3 t) => torque += t;
		public void AddRelativeTorque(Vector3 t) => AddTorque(transform.rotation * t);

		public void AddForceAtPosition(Vector3 f, Vector3 position)
		{
			AddForce(f);
			AddTorque(Vector3.Cross(position - transform.position, f));
		}
	}

	// a flat tile: its ground height and its side, set by the scene
	public class Terrain : Behaviour
	{
		public float height, size;
		public float detailObjectDistance, detailObjectDensity, treeBillboardDistance, treeDistance;

		public static Terrain[] activeTerrains => FindObjectsOfType<Terrain>();
		public static Terrain activeTerrain => activeTerrains.FirstOrDefault();

		/// <summary>
		/// Gives the tile's one height at any point, whereas a Unity Terrain samples its heightmap
		/// at the point's x and z.
		/// </summary>
		public float SampleHeight(Vector3 worldPosition) => height;

		internal static bool BelowGround(Terrain[] tiles, Vector3 p, out Terrain under)
		{
			under = tiles.FirstOrDefault(t => p.x >= t.transform.position.x && p.x <= t.transform.position.x + t.size && p.z >= t.transform.position.z && p.z <= t.transform.position.z + t.size);
			return under != null && p.y < under.SampleHeight(p);
		}
	}

	public class Camera : Behaviour { }
	public class AudioListener : Behaviour { }
	public class Renderer : Component { }
	public class Mesh : Object { }
	public class Sprite : Object { }

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Collision
	{
		public GameObject gameObject { get; internal set; }
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Physics
	{
		static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// true where the ray goes below a tile's ground within maxDistance
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
		{
			direction = direction / Vector3.Magnitude(direction);
			Terrain[] tiles = Terrain.activeTerrains;
			for (float d = 0f; d <= maxDistance; d++)
			{
				if (Terrain.BelowGround(tiles, origin + direction * d, out _))
				{
					return true;
				}
			}
			return false;
		}

		// forces to velocities to places; then the objects with an OnCollisionEnter that went below the ground collide with it
		internal static void Step(float dt)
		{
			List<(Transform, Vector3, Quaternion)> moves = new List<(Transform, Vector3, Quaternion)>();
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
			{
				if (!rb.isKinematic)
				{
					rb.velocity = (rb.velocity + (rb.force / rb.mass + (rb.useGravity ? gravity : Vector3.zero)) * dt) * (1f - rb.drag * dt);
					rb.angularVelocity = (rb.angularVelocity + rb.torque / rb.mass * dt) * (1f - rb.angularDrag * dt);
					float turn = Vector3.Magnitude(rb.angularVelocity);
					Quaternion rot = turn > 0f ? Quaternion.AngleAxis(turn * dt * 180f / Mathf.PI, rb.angularVelocity / turn) * rb.transform.rotation : rb.transform.rotation;
					moves.Add((rb.transform, rb.transform.position + rb.velocity * dt, rot.normalized));
				}
				rb.force = rb.torque = Vector3.zero;
			}
			// a body moves by its own velocity, not with its parent's
			foreach ((Transform t, Vector3 position, Quaternion rotation) in moves)
			{
				t.position = position;
				t.rotation = rotation;
			}
			Terrain[] tiles = Terrain.activeTerrains;
			foreach (GameObject o in PlayerLoop.Live())
			{
				if (o.destroyed || !o.components.Any(c => PlayerLoop.Message(c, "OnCollisionEnter") != null))
				{
					continue;
				}
				bool below = Terrain.BelowGround(tiles, o.transform.position, out Terrain under);
				if (below && !o.below)
				{
					PlayerLoop.Collide(o, under.gameObject);
				}
				o.below = below;
			}
		}
	}

	// Unity's player loop; the stand-in's own entry, called by the start
	public static class PlayerLoop
	{
		internal static List<GameObject> scene = new List<GameObject>();
		static List<(MonoBehaviour owner, IEnumerator steps, float due)> routines = new List<(MonoBehaviour, IEnumerator, float)>();

		internal static GameObject[] Live() => scene.Where(o => o.activeInHierarchy).ToArray();

		// a new, empty scene
		public static void Clear()
		{
			scene.Clear();
			routines.Clear();
			Time.frames = 0;
			Input.Hold([]);
			Input.Hold([]);
		}

		// one frame of Time.fixedDeltaTime, with these keys held
		public static void Frame(params KeyCode[] held)
		{
			Input.Hold(held);
			// Start for all, and for what their Start made
			while (Each("Start", true))
			{
			}
			Each("FixedUpdate");
			Physics.Step(Time.fixedDeltaTime);
			Each("Update");
			foreach (var r in routines.ToArray())
			{
				if (r.owner.gameObject.destroyed)
				{
					routines.Remove(r);
				}
				else if (r.due <= Time.time && r.owner.gameObject.activeInHierarchy)
				{
					routines.Remove(r);
					Guard(() => Resume(r.owner, r.steps));
				}
			}
			Time.frames++;
		}

		// the physics tells the scripts of both that they collided
		public static void Collide(GameObject a, GameObject b)
		{
			Tell(a, b);
			Tell(b, a);
		}

		static void Tell(GameObject to, GameObject other)
		{
			foreach (Component c in to.components.ToArray())
			{
				Send(c, "OnCollisionEnter", new Collision { gameObject = other });
			}
		}

		static bool Each(string message, bool start = false)
		{
			bool any = false;
			foreach (MonoBehaviour b in Live().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray())
			{
				if (b.gameObject.activeInHierarchy && b.enabled && b.started != start)
				{
					b.started = any = true;
					Send(b, message);
				}
			}
			return any;
		}

		internal static MethodInfo Message(Component c, string message) => c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

		static void Send(Component c, string message, params object[] args)
		{
			MethodInfo m = Message(c, message);
			if (m != null && !c.gameObject.destroyed)
			{
				Guard(() => m.Invoke(c, args));
			}
		}

		// an exception in a script is logged, and the frame goes on, as in Unity
		static void Guard(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Console.WriteLine(e is TargetInvocationException t ? t.InnerException : e);
			}
		}

		// runs a coroutine up to its next yield
		internal static void Resume(MonoBehaviour owner, IEnumerator steps)
		{
			if (steps.MoveNext())
			{
				routines.Add((owner, steps, Time.time + (steps.Current is WaitForSeconds w ? w.seconds : Time.fixedDeltaTime)));
			}
		}
	}
}
