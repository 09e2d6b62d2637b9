/*
 * Shows GM.playedTime, in seconds, as hh:mm:ss each frame; e.g. 3725.9 truncates to 3725 and
 * prints 01:02:05.
 */
using Rewired;
using UnityEngine;

public class MainMenu_Record : MainMenu
{
    public GameRecordSlot playedTime;

    private void Update()
    {
        float time = GM.playedTime;
        int seconds = (int)time;
        int minutes = seconds / 60;
        int hours = minutes / 60;
        seconds %= 60;
        minutes %= 60;

        playedTime.value.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
    }
}
