/*
 * An arrow that moves the party to a neighbouring room. It bobs sideways while enabled. On
 * interaction it picks a start point on the hero row and a goal prop by direction, then hands both
 * to the dungeon manager's move.
 */
using UnityEngine;

public class IS_MoveArrow : InteractiveStuff {
    public int direction;
    public SpriteRenderer sprite;
    /// <summary>
    /// Left empty so the base Start does not run for arrows.
    /// </summary>
    public override void Start()
    {
    }
    public override void OnEnable () {
        // The arrow shares the UI manager's press button, so no button needs to be created here.
        button = UM.pressButton;
        iTween.MoveBy(gameObject, iTween.Hash("x", 0.1, "easeType", iTween.EaseType.linear, "loopType", iTween.LoopType.pingPong, "time", 0.5));
	}

    /// <summary>
    /// Left empty so the arrow does nothing extra when the press button fires.
    /// </summary>
    public override void SetPressButtonFire()
    {

    }

    public override void CalculateResult()
    {
        Vector3 start = new Vector3(), goal = new Vector3();
        // The start is hero position 7 on the side chosen by playerDirection.
        if (DM.playerDirection)
            start = DM.BG.HeroPositionL[7].transform.position;
        else
            start = DM.BG.HeroPositionR[7].transform.position;
        // North and south goals use the room's prop IDs. West and east use fixed road points 2 and
        // 3.
        switch (direction)
        {
            case (int)DUNGEONDIR.NORTH:
                goal = DM.BG.back[DM.playerRoom.northWayPropID].transform.position;
                break;
            case (int)DUNGEONDIR.SOUTH:
                goal = DM.BG.center[DM.playerRoom.southWayPropID].transform.position;
                break;
            case (int)DUNGEONDIR.WEST:
                goal = DM.BG.road[2].transform.position;
                break;
            case (int)DUNGEONDIR.EAST:
                goal = DM.BG.road[3].transform.position;
                break;
        }
        DM.MovePlayer(direction, start, goal);
        button.gameObject.SetActive(false);
    }

    public override void TurnOnOffImageWhenGamePadIconAttached(bool turnOn)
    {
        sprite.enabled = turnOn;
    }
}
