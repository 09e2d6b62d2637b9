// Enums of the dungeon: room events, directions, interactive object states, explore skills.

public enum DUNGEONEVENT
{
    NONE,
    ENTERANCE,
    EXIT,
    BATTLE,
    BOSS,
    TREASURE,
    MERCHANT,
    REST,
    DAMAGE,
    QUEST,
    MISC
}

public enum DUNGEONDIR { NORTH, SOUTH, WEST, EAST }

public enum STATE { NONE, LOCKED, COVERED, AMBUSHED }

public enum TERRAIN { }

public enum EXPLORESKILL
{
    NONE,
    Clairvoyance,
    Dowsing,
    Revelation,
    SharpEye,
    Lust,
    Accumulate,
    Insurance,
    Training,
    Quash
}
