/*
 * Shows a win-streak reward whose label names the required streak. The icon is checked, grayed and
 * marked achieved once the best streak reaches it or its switch condition holds; the best streak
 * is maxWinStreak when isConquest is set, otherwise maxChallengeWin.
 */
using UnityEngine;

public class ArenaRewardIcon : ItemIcon
{
	public int streak;
	public UISprite check;
	public string rewardKey;
	public bool isConquest;
	public Switches getSwitch = new Switches();

	/// <summary>
	/// SetItem runs first because it writes a count into quantityLabel, which SetIcon then
	/// overwrites with the streak text.
	/// </summary>
	public override void Start()
	{
		if (data != null)
		{
			SetItem(data, 1);
		}
		SetIcon();
	}

	void OnEnable()
	{
		SetIcon();
	}

	public void SetIcon()
	{
		quantityLabel.text = Localization.Get("ArenaReward_Win").Replace("(n)", streak.ToString());

		int maxStreak = 0;
		if (isConquest)
		{
			maxStreak = GameManager.Instance.maxWinStreak;
		}
		else
		{
			maxStreak = GameManager.Instance.maxChallengeWin;
		}

		// Example: a streak of 5 with a best of 7 counts as achieved; a streak of 0 can only be
		// achieved through a set switch key.
		if ((streak != 0 && maxStreak >= streak) || (getSwitch.key != string.Empty && GameManager.Instance.CheckSwitchConditions(getSwitch.key, getSwitch.isDone)))
		{
			check.enabled = true;

			icon.GrayScale(true);
			quantityLabel.text += " " + Localization.Get("ObjectAchieved");
		}
		else
		{
			check.enabled = false;

			icon.GrayScale(false);
		}
	}
}
