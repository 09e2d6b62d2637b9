using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The scene's main light: its color by key (region or "Default", then "_" + time of day), and a short flash of another color.
public class LightControl : MonoBehaviour
{
	[System.Serializable]
	public class LightColor
	{
		public string key;
		public Color color;
	}

	public Light mainLight;
	public List<LightColor> colors;

	public void ChangeLightColor(string key)
	{
		// An unknown key leaves the light as it is.
		LightColor lightColor = colors.Find(x => x.key == key);
		if (lightColor != null)
		{
			mainLight.color = lightColor.color;
		}
	}

	Coroutine blink;
	Color original;

	// a flash started while another runs ends that one first, so the light goes back to its color before both
	public void MainLightBlink(float time, Color color)
	{
		if (blink != null)
		{
			StopCoroutine(blink);
			mainLight.color = original;
		}
		blink = StartCoroutine(IE_MainLightBlink(time, color));
	}

	IEnumerator IE_MainLightBlink(float time, Color color)
	{
		// Read here, after MainLightBlink has restored any earlier flash, so it never holds a
		// flash color.
		original = mainLight.color;
		mainLight.color = color;
		yield return new WaitForSeconds(time);
		mainLight.color = original;
		// Cleared so a later call does not restore a stale color.
		blink = null;
	}
}
