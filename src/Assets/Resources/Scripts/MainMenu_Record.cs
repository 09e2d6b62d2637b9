using Rewired;
using UnityEngine;

public class MainMenu_Record : MainMenu
{
    public GameRecordSlot playedTime;

    private void Update()
    {
        float num = GM.playedTime;
        int num2 = (int)num;
        int num3 = num2 / 60;
        int num4 = num3 / 60;
        num2 %= 60;
        num3 %= 60;

        playedTime.value.text = string.Format("{0:D2}:{1:D2}:{2:D2}", num4, num3, num2);
    }
}
