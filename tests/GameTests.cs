using UnityEngine;
using Xunit;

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
}
