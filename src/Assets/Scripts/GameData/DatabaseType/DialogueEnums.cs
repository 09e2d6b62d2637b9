// Enums of dialogue data (Emotion and PortraitPosition are parsed from Dialogue.csv by name).

public enum Emotion { Normal, Nonsense }

public enum PortraitPosition { LEFT }

/// <summary>
/// Null is the first member, so it is the default of any unset DialogEvent field.
/// </summary>
public enum DialogEvent { Null, GainItem, StartQuest, EndingCredit }
