using UnityEngine;
using Xunit;

public class EngineTests
{
	[Fact]
	public void DestroyedObjectEqualsNullAfterTheFrame()
	{
		Engine.Reset();
		var g = new GameObject("g");
		Object.Destroy(g);
		Assert.True(g != null);
		Engine.Step(0.1f);
		Assert.True(g == null);
	}
}
