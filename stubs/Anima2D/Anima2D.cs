// Stands in for Anima2D (SpriteMesh, SpriteMeshInstance, SpriteMeshAnimation): mesh assets by name, and the frame shown.
using UnityEngine;

namespace Anima2D
{
	public class SpriteMesh : ScriptableObject { }

	public class SpriteMeshInstance : MonoBehaviour
	{
		public SpriteMesh spriteMesh;
	}

	/// <summary>Shows frames[frame] on the SpriteMeshInstance of its GameObject.</summary>
	public class SpriteMeshAnimation : MonoBehaviour
	{
		public SpriteMesh[] frames;
		public int frame;

		void LateUpdate()
		{
			SpriteMeshInstance instance = GetComponent<SpriteMeshInstance>();
			if (instance != null && frames.Length > 0)
				instance.spriteMesh = frames[Mathf.Clamp(frame, 0, frames.Length - 1)];
		}
	}
}
