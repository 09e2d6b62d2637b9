// Stands in for UnityChan's spring bones (SpringManager, SpringBone): the bones and their reset flag.
using UnityEngine;

namespace UnityChan
{
	public class SpringManager : MonoBehaviour
	{
		public SpringBone[] springBones;
	}

	public class SpringBone : MonoBehaviour
	{
		public bool isReset;
	}
}
