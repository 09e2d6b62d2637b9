// Stand-in for UnityEngine's renderers, LensFlare and Font: they keep what is set on them; nothing is drawn.
namespace UnityEngine
{
	public class Font : Object { }

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
	}

	public class LensFlare : Behaviour
	{
		public float brightness = 1f;
	}
}
