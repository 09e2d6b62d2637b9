// Stand-in for the namespaces UnityEngine.UI and UnityEngine.EventSystems: src imports them and calls nothing in them.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	public abstract class Graphic : EventSystems.UIBehaviour { }
}
