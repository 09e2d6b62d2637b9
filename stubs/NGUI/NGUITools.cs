// Stands in for NGUI's NGUITools: the helpers the game calls.
using UnityEngine;

public static class NGUITools
{
	public static void SetActive (GameObject go, bool state) { go.SetActive(state); }
}
