/*
 * Stores a character's voice clips in three lists and looks them up by clip name. EraseNull is an
 * editor command that strips null and duplicate entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class VoiceData : ScriptableObject
{
    public List<AudioClip> dialog;
    public List<AudioClip> emotion;//0~2
    public List<AudioClip> speech;

    public AudioClip GetSpeech(string key)
    {
        // List.Find returns null when no clip has that name.
        return speech.Find(x => x.name == key);
    }
    public AudioClip GetDialog(string key)
    {
        return dialog.Find(x => x.name == key);
    }
    /// <summary>
    /// Index 0 means no emotion clip. Other indexes look for a clip named character_emotion_index.
    /// </summary>
    public AudioClip GetEmotion(string chaName,Emotion emo,int index)
    { 
            if(index==0)
                return null;
            else
                return emotion.Find(x => x.name == chaName + "_" + emo.ToString() + "_" + index);

    }
    [ContextMenu("EraseNull")]
    public void EraseNull()
    {
        dialog.RemoveAll(x => x == null);
        emotion.RemoveAll(x => x == null);
        speech.RemoveAll(x => x == null);
        dialog = dialog.Distinct().ToList();
        emotion = emotion.Distinct().ToList();
        speech = speech.Distinct().ToList();
    }

}
