/*
 * Shows a character's portrait in the turn order, marked by race, and forwards hover and click to
 * that character's battle UI.
 */
using UnityEngine;

public class TurnOrderIcon : MonoBehaviour
{
	public UISprite icon;
	public UISprite border;
	public CharacterStats cha;
	public TweenScale tween;

	public void SetIcon(CharacterStats stats, bool isPlayable)
    {
		this.transform.localScale = Vector3.one;
		this.cha = stats;
		this.icon.spriteName = this.cha.portraitImg;
		// Important characters use Portrait_<characterName> instead of their portraitImg.
		if (GameManager.Instance.CheckImportantCharacterName(stats.characterName))
        {
			this.icon.spriteName = "Portrait_" + this.cha.characterName;
		}
		// Humans get a white border and an unflipped portrait; every other race gets a red border
		// and a mirrored one.
		if (this.cha.race == RACE.HUMAN)
        {
			this.border.color = Color.white;
			this.icon.flip = UIBasicSprite.Flip.Nothing;
		}
		else
        {
			this.border.color = Color.red;
			this.icon.flip = UIBasicSprite.Flip.Horizontally;
		}
		this.tween.enabled = isPlayable;
	}

	private void OnHover(bool isOver)
    {
		if (isOver)
        {
			this.cha.ChaBUI.OnMouseEnter();
		}
		else
        {
			this.cha.ChaBUI.OnMouseExit();
		}
	}

	public void OnClick()
    {
		this.cha.ChaBUI.ClickExecute();
	}
}
