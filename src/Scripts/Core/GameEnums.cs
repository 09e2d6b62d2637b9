// Enums of the game state kept by GameManager.

public enum GameFlow { Title, Town, Dungeon, Battle, Arena }

public enum GameDifficulty { Easy, Normal, Hard }

public enum GameTime { Day, Night }

public enum CodexType { HISTORY, GEOGRAPHY, TRIVIA, RUMOR }

public enum GRIDSORT { JOB = 1, LEVEL, MENTAL }

public enum TEXTCOLOR { WHITE, BLACK, RED, YELLOW, GREEN, CYAN, BLUE, ORANGE, PURPLE }

public enum REACTION { LevelUp }

// Directions of UIManager.PopupSpeechBubble (an int, as its other callers pass it)
public static class EXTEND
{
	public const int POPUP = 6;
}
