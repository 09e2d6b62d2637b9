// Stand-in for UnityEngine.Camera: keeps its orthographic size; nothing is drawn.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
	}
}
