/*
 * Moves the dungeon minimap into a full map panel and centers it on the discovered rooms. Player 0
 * can then pan it with the move axes until it is closed. On close, the map returns to the first UI
 * root, centered on the player's room. The current quest event, if any, is shown beside the map.
 * Enabling and disabling the window switches the UI camera's vertical pan axis on and off.
 */
using Rewired;
using UnityEngine;

public class DungeonMap : MonoBehaviour
{
	public DungeonManager DM;

	public UIPanel mapPanel;
	public UICamera cam;

	Player rewiredPlayer;

	public GameObject questEventWindow;
	public UISprite questEventIcon;
	public UILabel questEventLabel;
	public UILabel questEventDescription;

    private void Awake()
    {
		rewiredPlayer = ReInput.players.GetPlayer(0);
	}

    private void Update()
	{
		if (rewiredPlayer.GetAxis("Move Vertical") != 0 || rewiredPlayer.GetAxis("Move Horizontal") != 0)
		{
			// Pans 5 units per second at full axis deflection, scaled by frame time.
			DM.UI.map.transform.Translate(new Vector3(rewiredPlayer.GetAxis("Move Horizontal") * Time.deltaTime * 5f,
				rewiredPlayer.GetAxis("Move Vertical") * Time.deltaTime * 5f, 0));
		}
	}

	public void NGUI_OpenDungeonMap()
	{
		SoundManager.Instance.PlaySound("ButtonClick");
		gameObject.SetActive(false);
		DM.UI.map.transform.SetParent(mapPanel.transform);
		// The bounds start at zero, so the origin is always inside them even if every spotted room
		// lies to one side.
		float minX = 0, maxX = 0, minY = 0, maxY = 0;
		for (int i=0;i<DM.rooms.Count;i++)
        {
			if (DM.rooms[i].spoted)
			{
                if (DM.rooms[i].transform.localPosition.x < minX)
                {
					minX = DM.rooms[i].transform.localPosition.x;
				}
				if (DM.rooms[i].transform.localPosition.x > maxX)
				{
					maxX = DM.rooms[i].transform.localPosition.x;
				}
				if (DM.rooms[i].transform.localPosition.y < minY)
				{
					minY = DM.rooms[i].transform.localPosition.y;
				}
				if (DM.rooms[i].transform.localPosition.y > maxY)
				{
					maxY = DM.rooms[i].transform.localPosition.y;
				}
			}
		}
		float meanX = (maxX + minX) * 0.5f;
		float meanY = (maxY + minY) * 0.5f;
		// Keeps the center within 500 by 300 of the player's room. For example, rooms spanning x 0
		// to 1400 give a center of 700, which is clamped to 500 with the player at 0. The map then
		// moves by half the negated center, -250.
		meanX = Mathf.Clamp(meanX, DM.playerRoom.transform.localPosition.x - 500, DM.playerRoom.transform.localPosition.x + 500);
		meanY = Mathf.Clamp(meanY, DM.playerRoom.transform.localPosition.y - 300, DM.playerRoom.transform.localPosition.y + 300);
		DM.UI.map.transform.localPosition = new Vector3(-meanX * .5f, -meanY * .5f, 0);
		gameObject.SetActive(true);
		mapPanel.ParentHasChanged();
		SetQuestEventUI(GameManager.Instance.questEvent);
	}

	public void NGUI_CloseDungeonMap()
	{
		SoundManager.Instance.PlaySound("ButtonClick");
		DM.UI.map.transform.SetParent(DM.UI.allUI[0].transform);
		DM.UI.map.transform.localPosition = new Vector3(-DM.playerRoom.transform.localPosition.x * .5f, -DM.playerRoom.transform.localPosition.y * .5f, 0);
		gameObject.SetActive(false);
		DM.UI.allUI[0].SetActive(false);
		// Toggling the root off and on and calling ParentHasChanged makes NGUI refresh the panel
		// that now holds the map.
		DM.UI.allUI[0].SetActive(true);
		DM.UI.allUI[0].GetComponent<UIPanel>().ParentHasChanged();
	}

	private void OnEnable()
    {
		cam.verticalPanAxisName = "Vertical";
    }

	private void OnDisable()
    {
		cam.verticalPanAxisName = string.Empty;
    }

	private void SetQuestEventUI(QuestEventData qeData)
    {
        if (qeData == null)
        {
			questEventWindow.SetActive(false);
			return;
		}
		questEventWindow.SetActive(true);
		questEventLabel.text = Localization.Get(qeData.name);
		questEventIcon.spriteName = "QE_" + qeData.name;
		if (qeData.passive != null)
		{
			questEventDescription.text = UIManager.Instance.MakePassiveDescription(qeData.passive);
		}
        else
		{
			questEventDescription.text = qeData.MakeDescription();
		}
	}
}
