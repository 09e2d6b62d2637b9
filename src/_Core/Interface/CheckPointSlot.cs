/*
 * Fills one checkpoint entry from the selected profile's checkpoint save. Once the load is
 * confirmed, it copies that save over the profile's main save and reloads the game. Initialize
 * reads the level, played time and quest through ES2 tags on the path
 * <profile>_CheckPoint_<index>. It keeps index so the later copy uses the same file.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class CheckPointSlot : MonoBehaviour
{
	public UISprite arrow;
	public UISprite icon;
	public UILabel ariaLevel;
	public UILabel playedTime;
	public UILabel date;
	public UILabel questComplete;

	private int index;

	private TitleManager m_TM;

    /// <summary>
    /// Looks up the TitleManager singleton on first use and caches it.
    /// </summary>
    protected TitleManager TM
    {
        get
        {
			if (m_TM == null)
			{
				m_TM = Singleton<TitleManager>.Instance;
			}
			return m_TM;
		}
		set { m_TM = value; }
    }

	private void OnHover(bool isOver)
	{
		arrow.enabled = isOver;
	}

	private void OnDisable()
	{
		arrow.enabled = false;
	}

	public void Initialize(int i, System.DateTime dateTime)
    {
		index = i;
		string sourcePath = TM.selectedProfile.name + "_CheckPoint_" + index;
		var charStats = ES2.Load<CharacterStats>(sourcePath + "?tag=cha_0");
		ariaLevel.text = Localization.Get("Level") + " " + charStats.level;
		// ES2.Load builds a live component here, so its GameObject is destroyed once the level is
		// read. The GameManager loaded below is handled the same way.
		GameObject.Destroy(charStats.gameObject);
		var gm = ES2.Load<GameManager>(sourcePath + "?tag=GM");
		float time = gm.playedTime;
		GameObject.Destroy(gm.gameObject);
		// Splits the total into hours, minutes and seconds. For example, 3725 gives 62 minutes and
		// 1 hour, then 5 seconds and 2 minutes, shown as 01:02:05.
		int seconds = (int)time;
		int minutes = seconds / 60;
		int hours = minutes / 60;
		seconds = seconds % 60;
		minutes = minutes % 60;
		playedTime.text = Localization.Get("Count_PlayedTime") + "\n" + string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
		date.text = dateTime.ToString();
		string questName = ES2.Load<string>(sourcePath + "?tag=playingQuest");
		var quest = GameManager.Instance.questDB.Find(x => x.name == questName);
        if (quest.boss == null)
        {
			icon.spriteName = "Portrait_Aria";
		}
		else
		{
			icon.spriteName = quest.boss.GetBossChaDB().portraitImg;
		}
		questComplete.text = "<" + quest.ReturnQuestName() + "> " + Localization.Get("QuestCleared");

		gameObject.SetActive(true);
    }

	public void NGUI_ConfirmLoadCheckPoint()
    {
		UIManager.Instance.OpenConfirmWindow("LoadCheckPoint_Warning", this, "LoadCheckPoint");
    }

	public void LoadCheckPoint()
    {
		StartCoroutine(IE_LoadCheckPoint());
    }

	IEnumerator IE_LoadCheckPoint()
    {
		UIManager.Instance.PreventInput(true);
		string fileName = TM.selectedProfile.name;
		string sourceFile = Path.Combine(Application.persistentDataPath, TM.selectedProfile.name + "_CheckPoint_" + index);
		string destFile = Path.Combine(Application.persistentDataPath, fileName);

		// Overwrites the profile's main save with this checkpoint file before LoadGame reads it by
		// the same profile name.
		File.Copy(sourceFile, destFile, true);
		yield return new WaitForSeconds(0.1f);

		SoundManager.Instance.PlaySound("BattleLost");
		GameManager.Instance.LoadGame(fileName, true, false);
	}
}
