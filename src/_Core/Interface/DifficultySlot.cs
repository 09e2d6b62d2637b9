/*
 * A difficulty button that shows its tooltip on hover and starts a new game with its difficulty
 * when picked.
 */
using UnityEngine;

public class DifficultySlot : MonoBehaviour
{
	public GameDifficulty difficulty;

	public UISprite arrow;

	TitleManager TM;

	private void Start()
    {
		TM = FindObjectOfType<TitleManager>();
    }

	public void StartGame()
    {
		// The difficulty is stored on GameManager before TitleManager.StartNewGame is called.
		GameManager.Instance.difficulty = difficulty;
		TM.StartNewGame();
    }

    public void OnHover(bool isOver)
    {
        if (isOver)
        {
			UIManager.Instance.ShowDifficultyTooltip(difficulty, transform);
        }
        else
        {
			UIManager.Instance.difficultyTooltip.window.SetActive(false);
		}
        if (arrow != null)
        {
			arrow.enabled = isOver;
		}
	}

    private void OnDisable()
    {
        if (arrow != null)
        {
			arrow.enabled = false;
		}
		// Hides the tooltip so it does not stay open after the slot is disabled.
		UIManager.Instance.difficultyTooltip.window.SetActive(false);
	}
}
