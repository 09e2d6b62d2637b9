// Stand-in for UnityEngine.Light and ParticleSystem: they keep what is set on them; nothing is lit or emitted.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color = Color.white;
	}

	public class ParticleSystem : Component
	{
		public struct MainModule
		{
			public bool loop;
			public float duration;
		}

		public MainModule main = new MainModule { loop = true, duration = 5f };
	}
}
