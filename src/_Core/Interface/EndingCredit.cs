/*
 * Plays the ending credits as one timed coroutine: fade in, logo, scrolling staff list, then six
 * ending pictures. Input stays blocked until the buttons appear. Finishing stops that sequence and
 * fades out and back in. When Quest_Main_OMEGA's condition holds, it records the six ending
 * pictures and saves. It then destroys the credits and restores the previous navigation target. In
 * battle, the picture and last message are hidden and the staff list is centered; otherwise the
 * title music plays and the list is offset. Fast-forward raises Time.timeScale, which also
 * shortens every WaitForSeconds here.
 */
using System.Collections;
using UnityEngine;

public class EndingCredit : MonoBehaviour
{
	public UISprite BG;
	public UISprite logoFont;
	public TweenAlpha logoAlpha;
	public TweenPosition creditScroll;
	public UISprite picture;
	public TweenAlpha pictureAlpha;
	public float pictureTime;
	public GameObject buttonContainer;
	public UILabel fastForwardLabel;
	public bool nguiFalseBool;

	public GameObject staffs;
	public UILabel lastMessage;

	GameObject beforeNav;

	public float fastForwardTimeScale = 3f;

	private GameManager m_GM;

    private GameManager GM
    {
        get
        {
			if (m_GM == null)
            {
				m_GM = GameManager.Instance;
            }
			return m_GM;
        }
        set
        {
			m_GM = value;
        }
    }

    private void Start()
    {
		if (Localization.language == "Korean")
		{
			logoFont.spriteName = "NewLogo_Korean";
		}
		else
		{
			logoFont.spriteName = "NewLogo_Japanese";
		}
		if (GM.gameFlow == GameFlow.Battle)
		{
			picture.gameObject.SetActive(false);
			lastMessage.enabled = false;
			staffs.transform.localPosition = Vector3.zero;
		}
		else
		{
			SoundManager.Instance.PlayMusic(GameFlow.Title);
			picture.gameObject.SetActive(true);
			lastMessage.enabled = true;
			staffs.transform.localPosition = new Vector3(520, 0, 0);
		}
		if (GM.gameFlow == GameFlow.Town)
        {
			Singleton<TownManager>.Instance.PopupRandomIdleSpeech(false);
		}
		// The hovered object is saved so navigation can return to it after the credits are
		// destroyed.
		beforeNav = UICamera.hoveredObject;
		logoAlpha.ResetToBeginning();
		creditScroll.ResetToBeginning();
		pictureAlpha.ResetToBeginning();
		buttonContainer.SetActive(false);
		// Starts at normal speed whatever time scale was set before.
		ToggleFastForward(true);
		RunCredit();
    }

	public void NGUI_ReturnInput()
    {
		UIManager.Instance.PreventInput(false);
    }

	public void RunCredit()
	{
		StartCoroutine(IE_RunCredit());
	}

	IEnumerator IE_RunCredit()
	{
		UIManager.Instance.PreventInput(true);
		yield return new WaitForSeconds(2f);
		UIManager.Instance.FadeInOut(true, 2f, 0f);
		yield return new WaitForSeconds(2f);
		logoAlpha.enabled = true;
		yield return new WaitForSeconds(logoAlpha.duration);
		yield return new WaitForSeconds(1f);
		creditScroll.enabled = true;
		UIManager.Instance.SetNavigation(gameObject);
		yield return new WaitForSeconds(pictureTime);
		buttonContainer.SetActive(true);
		UIManager.Instance.PreventInput(false);
		// Each of Ending_0 to Ending_5 fades in, stays for pictureTime, then fades out, with 2.5
		// seconds before the next one.
		for (int i=0;i<6;i++)
        {
			picture.spriteName = "Ending_" + i;
			pictureAlpha.enabled = true;
			pictureAlpha.PlayForward();
			yield return new WaitForSeconds(pictureTime);
			pictureAlpha.PlayReverse();
			yield return new WaitForSeconds(2.5f);
        }
	}

	public void NGUI_FinishCredit(bool isFastClose)
    {
		// Stops the running credit sequence so its remaining waits and picture changes do not
		// continue during the finish.
		StopAllCoroutines();
		StartCoroutine(IE_FinishCredit(isFastClose));
	}

	IEnumerator IE_FinishCredit(bool isFastClose = false)
    {
		UIManager.Instance.PreventInput(true);
		ToggleFastForward(true);
		if (!isFastClose)
        {
			yield return new WaitForSeconds(5f);
		}
		UIManager.Instance.FadeInOut(false, 3f, 0f);
		yield return new WaitForSeconds(3f);
		BG.color = Vector4.zero;
		yield return new WaitForSeconds(2f);
		UIManager.Instance.FadeInOut(true, 2f, 0f);
		yield return new WaitForSeconds(2f);
		UIManager.Instance.PreventInput(false);
		if (GM.CheckSwitchConditions("Quest_Main_OMEGA"))
        {
			UIManager.Instance.OpenHelpWindow("Help_ETC_GameClear");
			for (int i=0;i<6;i++)
            {
				if (!GM.pictures.ContainsKey("Ending_" + i))
				{
					// Existing entries keep their value; missing ones are added as false.
					GM.pictures.Add("Ending_" + i, false);
				}
			}
			GM.SaveGame(string.Empty);
		}
		// Destroy takes effect at the end of the frame, so the lines after it still run.
		Destroy(gameObject);
		UIManager.Instance.SetNavigation(beforeNav);
		if (GM.gameFlow == GameFlow.Town)
		{
			Singleton<TownManager>.Instance.PopupRandomIdleSpeech(true);
			SoundManager.Instance.PlayMusic(GameFlow.Town);
		}
	}

	public void NGUI_ToggleFastForward(bool reset)
    {
		SoundManager.Instance.PlaySound("ButtonClick");
		ToggleFastForward(reset);
	}

	public void ToggleFastForward(bool reset)
    {
        // Only an exact time scale of 1 switches to fast. Any other value, or reset, returns to 1
        // and restores the FastForward label.
        if (!reset && Time.timeScale == 1f)
		{
            fastForwardLabel.text = Localization.Get("Cancel");
			Time.timeScale = fastForwardTimeScale;
        }
        else
        {
            fastForwardLabel.text = Localization.Get("FastForward");
            Time.timeScale = 1f;
        }
    }
}
