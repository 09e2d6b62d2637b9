/*
 * Fills a gauge from GameManager.ultimate each frame and shows a burning effect while the gauge
 * reads zero.
 */
using UnityEngine;

public class UltimateButton : MonoBehaviour
{
	[Header("<Cash>")]
	public BattleManager BM;
	public BattleUI BUI;

	public GameObject burningEffect;

	public UISlider gauge;

	private void Update()
	{
		if (BM.playableStats != null)
		{
			// For example, ultimate 40 gives 0.6, and ultimate 100 gives 0, which turns the effect
			// on.
			gauge.value = (100 - GameManager.Instance.ultimate) / 100f;
		}
		if (gauge.value == 0)
		{
			burningEffect.SetActive(true);
		}
		else
		{
			burningEffect.SetActive(false);
		}
	}
}
