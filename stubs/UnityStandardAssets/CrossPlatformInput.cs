// Stands in for Unity Standard Assets' CrossPlatformInput: src names only its namespace, in a using line.
namespace UnityStandardAssets.CrossPlatformInput
{
	static class CrossPlatformInputManager { }
}
