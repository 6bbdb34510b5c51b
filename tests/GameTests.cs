/*
 * Xunit tests that drive a flight game through a static Scene and read back the local player's
 * PlaneController, its camera, bullets, debris, targets and HUD. The constructor rebuilds the
 * scene with a fixed random seed before each test. Each test then feeds Scene.Run text commands
 * such as key names, bare counts, "hit A B", "reset" or "port N", and checks the resulting state.
 * The small helpers gather scene objects by type or by name for those asserts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the scene is static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	/// <summary>
	/// xunit creates a new GameTests for each fact, so every test starts from a freshly built
	/// scene; seed 7 keeps random placement repeatable between runs.
	/// </summary>
	public GameTests()
	{
		Random.InitState(7);
		Scene.Build();
	}

	static PlaneController Plane => Scene.plane;

	/// <summary>
	/// Takes the first NetworkTargetController found, so it relies on Build having spawned at least
	/// one target.
	/// </summary>
	static GameObject Target() => Object.FindObjectsOfType<NetworkTargetController>()[0].gameObject;

	/// <summary>
	/// The asserts compare whole ordered arrays, so they depend on the order FindObjectsOfType
	/// returns the debris in.
	/// </summary>
	static string[] Debris() => Object.FindObjectsOfType<NetworkPartController>().Select(d => d.name).ToArray();

	/// <summary>
	/// Only images active in the hierarchy are kept, so a hidden marker drops out of this list
	/// while still existing under parentPanel.
	/// </summary>
	static Sprite[] Markers() => Plane.parentPanel.GetComponentsInChildren<Image>().Where(i => i.gameObject.activeInHierarchy).Select(i => i.sprite).ToArray();

	/// <summary>
	/// Order is elevator, wing, rudder, matching the el/w/r prefixes in the expected names.
	/// </summary>
	static string[] Surfaces() => new[] { Plane.eL.mesh.name, Plane.wing.mesh.name, Plane.rudder.mesh.name };

	[Fact]
	public void UpArrowRaisesThrottleAndSpeedGrows()
	{
		// Throttle starts at 50 and one UpArrow moves it by 10, giving 60.
		Assert.Equal("50", Plane.throttleText.text);
		float speed = float.Parse(Plane.speedText.text);
		Scene.Run("UpArrow");
		Assert.Equal("60", Plane.throttleText.text);
		Scene.Run("50");
		Assert.True(float.Parse(Plane.speedText.text) > speed);
	}

	[Fact]
	public void BodyHitWhileFiringCrashesThePlane()
	{
		Scene.Run("Space");
		Scene.Run("3");
		Scene.Run("hit Plane/Body Terrain");
		Assert.True(Plane.cameraController.isCrashed);
		Assert.True(Plane.rb.isKinematic);
		Assert.False(Plane.isAlive);
		Assert.Equal("-15", Plane.scoreText.text);
		// A body hit detaches all five parts as debris, and the camera then follows the Body
		// clone.
		Assert.Equal(new[] { "Elevator(Clone)", "Rudder(Clone)", "Wing(Clone)", "Propellor(Clone)", "Body(Clone)" }, Debris());
		Assert.Equal("Body(Clone)", Plane.cameraController.plane.name);
		Assert.False(Plane.body.gameObject.activeInHierarchy);
	}

	[Fact]
	public void PortFieldSetsTheNetworkPort()
	{
		// Run returns text that ends with the port it just set.
		Assert.EndsWith("port 7778", Scene.Run("port 7778"));
		Assert.Equal(7778, Scene.room.networkManager.networkPort);
	}

	[Fact]
	public void ControlsShowTheirSurfacesAndTurnThePlane()
	{
		Scene.Run("10 S D E");
		Assert.Equal(new[] { "elUp", "wRight", "rRight" }, Surfaces());
		Assert.NotEqual(Vector3.zero, Plane.rb.angularVelocity);
		Scene.Run("W A Q");
		Assert.Equal(new[] { "elDown", "wLeft", "rLeft" }, Surfaces());
		Scene.Run("1");
		Assert.Equal(new[] { "elNeutral", "wNeutral", "rNeutral" }, Surfaces());
	}

	[Fact]
	public void ThrottleStaysWithinZeroToHundred()
	{
		// Seven raises from 50 would reach 120 without a limit, but the text stops at 100; twelve
		// drops from 100 would reach -20, but throttle stops at 0.
		for (int i = 0; i < 7; i++)
		{
			Scene.Run("UpArrow");
			Scene.Run("1");
		}
		Assert.Equal("100", Plane.throttleText.text);
		for (int i = 0; i < 12; i++)
		{
			Scene.Run("DownArrow");
			Scene.Run("1");
		}
		Assert.Equal(0, Plane.throttle);
	}

	[Fact]
	public void HudWarnsOfSpeedAndAltitude()
	{
		(float speed, float height, Color speedColor, Color altitudeColor)[] cases = {
			(14f, 499f, Color.red, Color.white), (19f, 501f, Color.yellow, Color.yellow), (50f, 549f, Color.white, Color.yellow), (81f, 551f, Color.yellow, Color.red) };
		// Each case sits just either side of a threshold: speed 14 is red, 19 and 81 are yellow,
		// 50 is white; altitude 499 is white, 501 and 549 are yellow, 551 is red.
		foreach (var c in cases)
		{
			Vector3 p = Plane.transform.position;
			Plane.transform.position = new Vector3(p.x, c.height, p.z);
			// The plane's forward axis is transform.right, the same axis the camera offset and
			// respawn raycast use.
			Plane.rb.velocity = Plane.transform.right * c.speed;
			Scene.Run("1");
			Assert.Equal((c.speedColor, c.altitudeColor), (Plane.speedText.color, Plane.altitudeText.color));
		}
	}

	[Fact]
	public void CameraFollowsBehindAndWatchesTheCrash()
	{
		Transform cam = Plane.cameraController.transform;
		Scene.Run("1");
		// The camera is expected within 0.5 of a point 15 units behind the plane along -right and
		// 5 units along its up.
		Assert.True(Vector3.Magnitude(cam.position - (Plane.transform.position - Plane.transform.right * 15f + Plane.transform.up * 5f)) < 0.5f);
		Scene.Run("hit Plane/Body Terrain");
		Transform body = Plane.cameraController.plane.transform;
		Vector3 offset = cam.position - body.position;
		Scene.Run("20");
		// Once crashed, the camera keeps its offset from the body over 20 more runs and does not
		// chase the original plane.
		Assert.True(Vector3.Magnitude(cam.position - body.position - offset) < 0.01f);
		Assert.True(Plane.cameraController.isCrashed);
	}

	[Fact]
	public void TerrainTileIsFoundByName()
	{
		CameraController cam = Plane.cameraController;
		Assert.Equal("Terrain", cam.GetClosestCurrentTerrain(new Vector3(500f, 0f, 500f)).name);
		// Tiles away from the origin are named "Terrain_" plus their corner as a Vector3 string;
		// points on a corner, as at -1000, -1000, still resolve to that tile.
		Assert.Equal("Terrain_(-1000.0, 0.0, 1000.0)", cam.GetClosestCurrentTerrain(new Vector3(-500f, 0f, 1500f)).name);
		Assert.Equal("Terrain_(-1000.0, 0.0, -1000.0)", cam.GetClosestCurrentTerrain(new Vector3(-1000f, 0f, -1000f)).name);
		// At x 2500 no tile covers the point, so null comes back.
		Assert.Null(cam.GetClosestCurrentTerrain(new Vector3(2500f, 0f, 0f)));
		Plane.transform.position = new Vector3(2500f, -20f, 0f);
		Scene.Run("2");
		// With no tile under it, the camera ends at height 5 rather than following the plane down
		// to -20.
		Assert.Equal(5f, cam.transform.position.y);
	}

	[Fact]
	public void FiringSendsVolleysWhileHeld()
	{
		Scene.Run("Space");
		// One Space fires a volley of four; holding it for four more runs adds none, and the next
		// Space press adds another four.
		Assert.Equal(4, Object.FindObjectsOfType<BulletController>().Length);
		Scene.Run("4 Space");
		BulletController bullet = Object.FindObjectsOfType<BulletController>()[0];
		Assert.Same(Plane.transform, bullet.transform.parent);
		Assert.True(Vector3.Magnitude(bullet.GetComponent<Rigidbody>().velocity) > 1000f);
		Assert.Equal(4, Object.FindObjectsOfType<BulletController>().Length);
		Scene.Run("Space");
		Assert.Equal(8, Object.FindObjectsOfType<BulletController>().Length);
		Scene.Run("10");
		Assert.Equal(8, Object.FindObjectsOfType<BulletController>().Length);
	}

	[Fact]
	public void BulletIsRemovedAfterTenSeconds()
	{
		Scene.Run("Space");
		Scene.Run("1");
		// held in the air, away from the ground
		Plane.rb.isKinematic = true;
		foreach (BulletController b in Object.FindObjectsOfType<BulletController>())
		{
			b.GetComponent<Rigidbody>().isKinematic = true;
		}
		Scene.Run("490");
		Assert.Equal(4, Object.FindObjectsOfType<BulletController>().Length);
		Scene.Run("10");
		Assert.Empty(Object.FindObjectsOfType<BulletController>());
	}

	[Fact]
	public void HitsScoreOnTargetsAndOtherPlayers()
	{
		Scene.Run("Space");
		Scene.Run("1");
		Scene.Run("hit Bullet Target");
		// A target hit scores 10 and removes the target; a hit on the remote player's wing then
		// adds 35, giving 45.
		Assert.Equal("10", Plane.scoreText.text);
		Assert.Empty(Object.FindObjectsOfType<NetworkTargetController>());
		Scene.Run("hit Bullet Remote/Wing");
		Assert.Equal("45", Plane.scoreText.text);
	}

	[Fact]
	public void OwnPartScoresNothingAndBouncesLetABulletThrough()
	{
		Scene.Run("Space");
		Scene.Run("1");
		BulletController bullet = Object.FindObjectsOfType<BulletController>()[0];
		// With one bounce allowed, the first hit on an own part leaves the bullet alive and the
		// second removes it; neither scores.
		bullet.bouncesAllowed = 1;
		Scene.Run("hit Bullet Plane/Wing");
		Assert.True(bullet);
		Scene.Run("hit Bullet Plane/Rudder");
		Assert.False(bullet);
		Assert.Equal("0", Plane.scoreText.text);
	}

	[Fact]
	public void AnotherPlayersBulletTakesAPartOff()
	{
		// Spawns a bullet owned by the remote player, so that "Bullet" in the next hit comes from
		// another player.
		Scene.remote.CmdSpawnBullets(Scene.remote.gameObject, 0f, Vector3.zero, 0f, Scene.remote.netId);
		Scene.Run("1");
		Scene.Run("hit Plane/Elevator Bullet");
		Assert.False(Plane.eL.gameObject.activeInHierarchy);
		Assert.Equal(new[] { "Elevator(Clone)" }, Debris());
	}

	[Fact]
	public void PartComesOffOnlyOnceAndNotByItsOwnFreshDebrisOrBullets()
	{
		// Wing comes off once; the second hit adds no more debris.
		Scene.Run("hit Plane/Wing Target");
		Scene.Run("hit Plane/Wing Terrain");
		Assert.Equal(new[] { "Wing(Clone)" }, Debris());
		Scene.Run("Space");
		Scene.Run("1");
		Scene.Run("hit Plane/Rudder Bullet");
		Scene.Run("hit Plane/Rudder Wing(Clone)");
		Assert.False(Plane.rudderGone);
		// After 100 runs the wing debris is no longer fresh, so its hit now takes the rudder off.
		Scene.Run("100");
		Scene.Run("hit Plane/Rudder Wing(Clone)");
		Assert.True(Plane.rudderGone);
	}

	[Fact]
	public void EachPartTakesItsEffectOff()
	{
		Scene.Run("hit Plane/Elevator Terrain");
		Assert.True(Plane.elGone);
		// Losing the elevator halves lift from the reset value 0.1 to 0.05 and zeroes pitch;
		// losing the wing as well brings lift to 0.1/2/1000.
		Assert.Equal((0.05f, 0f), (Plane.liftMultiplier, Plane.pitchMult));
		Scene.Run("hit Plane/Propellor Terrain");
		Assert.Equal(0f, Plane.throttleMultiplier);
		Scene.Run("hit Plane/Wing Terrain");
		Assert.True(Plane.wingGone);
		Assert.Equal((0.1f / 2 / 1000, 0f), (Plane.liftMultiplier, Plane.rollMult));
		Assert.NotEqual(0f, Plane.rollOffset);
		Scene.Run("hit Plane/Rudder Terrain");
		Assert.True(Plane.rudderGone);
		Assert.Equal(new[] { "Elevator(Clone)", "Propellor(Clone)", "Wing(Clone)", "Rudder(Clone)" }, Debris());
	}

	[Fact]
	public void RespawnPutsThePlaneBackAboveClearGround()
	{
		Scene.Run("hit Plane/Body Terrain");
		Scene.Run("reset");
		Assert.False(Plane.cameraController.isCrashed);
		Assert.True(Plane.isAlive && !Plane.rb.isKinematic && !Plane.elGone && !Plane.wingGone && !Plane.rudderGone);
		// These are the values respawn restores: throttle 0.075, lift 0.1, pitch 2, roll 3, yaw
		// 50.
		Assert.Equal((0.075f, 0.1f, 2f, 3f, 50f), (Plane.throttleMultiplier, Plane.liftMultiplier, Plane.pitchMult, Plane.rollMult, Plane.yawMult));
		Assert.All(Plane.planeObjects, p => Assert.True(p.activeInHierarchy && p.GetComponent<PlaneCollisionController>().isAttached));
		for (int i = 0; i < 5; i++)
		{
			Vector3 at = Plane.transform.position;
			float ground = Plane.cameraController.GetClosestCurrentTerrain(at).SampleHeight(at);
			// Each of five respawns must put the plane 19 to 100 above the sampled ground, with
			// 1000 units of clear air ahead and a speed of about 30.
			Assert.InRange(at.y - ground, 19f, 100f);
			Assert.False(Physics.Raycast(at, Plane.transform.right, 1000f));
			Assert.InRange(Vector3.Magnitude(Plane.rb.velocity), 29f, 31f);
			Scene.Run("reset");
		}
	}

	[Fact]
	public void TargetsAreSentUpEveryTenSecondsAndFlyForward()
	{
		GameObject first = Target();
		Vector3 start = first.transform.position;
		// Targets start at height 1000; after 500 runs a second one exists and the first has moved
		// more than 500.
		Assert.Equal(1000f, start.y);
		Scene.Run("500");
		Assert.Equal(2, Object.FindObjectsOfType<NetworkTargetController>().Length);
		Assert.True(Vector3.Magnitude(first.transform.position - start) > 500f);
	}

	[Fact]
	public void TargetsAndDebrisAreRemovedInTime()
	{
		GameObject target = Target();
		Scene.Run("hit Plane/Wing Terrain");
		GameObject debris = Object.FindObjectsOfType<NetworkPartController>()[0].gameObject;
		// Debris survives 5098 runs and is gone within 5103; the target survives a total of 5993
		// runs and is gone by 6003.
		Scene.Run("5098");
		Assert.True(debris);
		Scene.Run("5");
		Assert.False(debris);
		Scene.Run("890");
		Assert.True(target);
		Scene.Run("10");
		Assert.False(target);
	}

	[Fact]
	public void MarkersShowOtherPlayersAndTheCursorMoves()
	{
		Scene.Run("1");
		// The remote player's marker and its shoot marker both show.
		Assert.Contains(Plane.markerImg, Markers());
		Assert.Contains(Plane.shootMarkerImg, Markers());
		Assert.NotEqual(Vector3.zero, Plane.cursor.localPosition);
	}

	[Fact]
	public void MarkersUseTargetSpritesAndHideOrGoWithTheirObject()
	{
		GameObject target = Target();
		target.transform.position = Plane.transform.position + Plane.transform.right * 200f;
		Scene.Run("1");
		// Sorting by sprite name length puts the four markers in the expected order: player,
		// player shoot, target, target shoot.
		Assert.Equal(new[] { Plane.markerImg, Plane.shootMarkerImg, Plane.targetMarkerImg, Plane.targetShootMarkerImg }, Markers().OrderBy(s => s.name.Length));
		// Marking the remote player dead hides its markers, and destroying the target removes its
		// marker with it.
		Scene.remote.GetComponent<ServerController>().UpdatePlayerSettings(new ServerController.PlayerStatList { isAlive = false });
		NetworkServer.Destroy(target);
		Scene.Run("1");
		Assert.Empty(Markers());
		// The player's marker image stays under the panel, only hidden.
		Assert.Single(Plane.parentPanel.GetComponentsInChildren<Image>(), i => i.sprite == Plane.markerImg);
	}
}
