// Stands in for NGUI's TypewriterEffect: the speed settings of the label it sits on.
using UnityEngine;

/// <summary>
/// Types nothing: NGUI's version reveals the label's text gradually.
/// </summary>
public class TypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 20;
	public float delayOnPeriod;
}
