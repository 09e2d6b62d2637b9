// Stands in for Easy Character Movement (ECM): src names only its namespace, in using lines.
namespace ECM
{
	static class Namespace { }
}
