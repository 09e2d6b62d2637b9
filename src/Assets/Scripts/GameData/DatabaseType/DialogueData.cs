/*
 * Defines dialogue assets as a list of Talk lines plus the switches that gate and close the
 * dialogue. ReadCSV, run from the inspector, fills the lines from the Dialogue CSV resource by
 * matching keys of the form assetName_index. It keeps event lines in place and registers the asset
 * with the scene GameManager. ExportCSV writes the spoken lines back out. At runtime,
 * CheckStartable gates the dialogue on switches and SetEndSwitches records that it has run.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Talk
{
    public string chaName;
    public int index;
    public Emotion emotion;
    public PortraitPosition chaPosition;
    public string text;
    public DialogEvent dialogEvent;
    public int voice;
}

public class DialogData : ScriptableObject
{
    public List<Switches> conditions;
    public List<Talk> talk;
    public List<Switches> endSwitches;
    public List<Talk> endEvents;
    //--------------
    [ContextMenu("ReadCSV")]
    public void ReadCSV()
    {
        TextAsset dialogueCsv = Resources.Load("Dialogue") as TextAsset;

        string[][] grid = CsvParser2.Parse(dialogueCsv.text);
        int startLine=0;
        int index = 0;

        // Searches the whole grid without stopping, so the last row keyed name_0 wins; a match on
        // row 0 counts as not found.
        string dialogKey = this.name + "_" + 0;
        for (int i = 0; i < grid.Length; i++)
        {
            if (grid[i][0] == dialogKey)
            {
                startLine = i;
            }
        }

        if (startLine == 0)
        {
            return;
        }

        // An empty list gets one placeholder line so the loop below has a slot to fill.
        if (talk == null || talk.Count == 0)
        {
            talk = new List<Talk>();
            talk.Add(new Talk());
        }

        // Non-event slots consume CSV rows in order while event slots keep their place. Slots
        // [line, event, line] take rows _0 and _1 into slots 0 and 2.
        for (int i = 0; i < talk.Count; i++)
        {
            if (talk[i].dialogEvent == DialogEvent.Null)
            {
                SetTalk(talk[i], startLine, grid, index);
                startLine++;
                index++;
            }
            else
            {
                talk[i].index = 0;
                talk[i].chaName = "Event";
                talk[i].emotion = Emotion.Normal;
                talk[i].chaPosition = PortraitPosition.LEFT;
            }
        }

        // Rows under the next consecutive key are appended as new lines, and a gap in the
        // numbering ends the read.
        while (startLine < grid.Length && grid[startLine][0] == this.name + "_" + index)
        {
            Talk t = new Talk();
            SetTalk(t, startLine, grid, index);
            startLine++;
            index++;
            talk.Add(t);
        }


        if(endEvents!=null)
        {
            for (int i = 0; i < endEvents.Count; i++)
            {
                endEvents[i].index = 0;
                endEvents[i].chaName = "Event";
            }
        }

        // Found by object name rather than through the singleton, so this works in the editor with
        // a GameManager in the scene.
        GameManager gm = GameObject.Find("GameManager").GetComponent<GameManager>();
        if (!gm.dialogDB.Contains(this))
        {
            gm.dialogDB.Add(this);
        }
    }
    //--------------
    public void SetTalk(Talk talk, int csvIndex, string[][] grid, int index)
    {
        talk.index = index;
        talk.chaName = grid[csvIndex][1];
        // Enum.Parse throws on a cell that is not a member name, which stops the import.
        talk.emotion = (Emotion)System.Enum.Parse(typeof(Emotion), grid[csvIndex][2]);
        talk.chaPosition = (PortraitPosition)System.Enum.Parse(typeof(PortraitPosition), grid[csvIndex][3]);

        int voice;
        // An empty or non-numeric voice cell falls back to 1.
        if (!int.TryParse(grid[csvIndex][4], out voice)) voice = 1;
        talk.voice = voice;

        talk.text = grid[csvIndex][5];
    }
    //-------------------
    [ContextMenu("ExportCSV")]
    public void ExportCSV()
    {
        using (CsvFileWriter writer = new CsvFileWriter("Assets/Resources/Dialog/" + this.name + ".csv"))
        {
            List<string> row;
            row = new List<string>() { "Key", "Name", "Emotion", "Position", "Korean" };
            writer.WriteRow(row);
            row.Clear();

            for (int i = 0; i < talk.Count; i++)
            {
                // Event lines have no CSV row and are skipped. The text column takes the localized
                // string with its speaker prefix cut off.
                if (talk[i].chaName != "Event")
                {
                    row.Add(this.name + "_" + talk[i].index);
                    row.Add(talk[i].chaName);
                    row.Add(talk[i].emotion.ToString());
                    row.Add(talk[i].chaPosition.ToString());
                    row.Add(CutName(Localization.Get(this.name + "_" + talk[i].index),false));
                    writer.WriteRow(row);
                    row.Clear();
                }
            }
        }
    }
    //--------------
    public string CutName(string text, bool isName)
    {
        // Splits at the first colon: "Ann: Hi" gives "Ann" as a name or "Hi" as text. Text mode
        // skips the colon and one following character, so it expects at least one character after
        // the colon. Without a colon it returns null.
        int index = text.IndexOf(':');
        if (index < 0) return null;

        if(isName)
            text = text.Substring(0, index);
        else
            text = text.Substring(index + 2);


        return text;
    }
    //-------------
    public void SetEndSwitches()
    {        
        // The dialogue's own switch is set true, except for names containing NPC_, which are set
        // false and so stay startable under CheckStartable.
        GameManager.Instance.AdjustSwitch(this.name, !this.name.Contains("NPC_"));

        for (int i = 0; i < endSwitches.Count; i++)
        {
            GameManager.Instance.AdjustSwitch(endSwitches[i].key, endSwitches[i].isDone);
        }
    }
    //-------------
    public bool CheckStartable()
    {
        // A dialogue whose own switch is already done cannot start again; after that, every
        // condition must pass.
        var switchDB = GameManager.Instance.ReturnSwitch(this.name);
        if (switchDB != null && switchDB.isDone)
            return false;

        for (int i = 0; i < conditions.Count; i++)
        {
            if (!GameManager.Instance.CheckSwitchConditions(conditions[i].key, conditions[i].isDone))
                return false;
        }
        return true;
    }
}
