// Stands in for Unity Standard Assets' image effect Blur: a camera effect that is only switched on and off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour { }
}
