using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// the scene is static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	public GameTests()
	{
		Random.InitState(7);
		Scene.Build();
	}

	[Fact]
	public void UpArrowRaisesThrottleAndSpeedGrows()
	{
		Assert.Equal("50", Scene.plane.throttleText.text);
		float speed = float.Parse(Scene.plane.speedText.text);
		Scene.Run("UpArrow");
		Assert.Equal("60", Scene.plane.throttleText.text);
		Scene.Run("50");
		Assert.True(float.Parse(Scene.plane.speedText.text) > speed);
	}

	static string[] Debris() => Object.FindObjectsOfType<NetworkPartController>().Select(d => d.name).ToArray();

	[Fact]
	public void BodyHitWhileFiringCrashesThePlane()
	{
		Scene.Run("Space");
		Scene.Run("3");
		Scene.Run("hit Plane/Body Terrain");
		PlaneController pc = Scene.plane;
		Assert.True(pc.cameraController.isCrashed);
		Assert.True(pc.rb.isKinematic);
		Assert.False(pc.isAlive);
		Assert.Equal("-15", pc.scoreText.text);
		Assert.Equal(new[] { "Elevator(Clone)", "Rudder(Clone)", "Wing(Clone)", "Propellor(Clone)", "Body(Clone)" }, Debris());
		Assert.Equal("Body(Clone)", pc.cameraController.plane.name);
		Assert.False(pc.body.gameObject.activeInHierarchy);
	}
}
