// Stand-in for UnityEngine.Random: a seedable generator (InitState) behind Range.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random generator = new System.Random();

		public static void InitState(int seed) => generator = new System.Random(seed);
		public static float value => generator.Next(0x1000001) / (float)0x1000000;
		public static int Range(int min, int max) => max > min ? generator.Next(min, max) : min;
		public static float Range(float min, float max) => min + (max - min) * value;
	}
}
