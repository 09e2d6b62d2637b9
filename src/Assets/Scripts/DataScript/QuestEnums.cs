// Enums of quest data.

public enum QUESTTYPE { MAIN, SUB, REPEAT, BOSS }

public enum QUESTGOAL
{
    HUNT,
    RESOURCE,
    CLEANSE,
    CARTOGRAPH,
    ESCAPE,
    BOSS,
    DIRECTBOSS
}

public enum QUESTBONUS { None, Random, Hero, Explore, Greed }

public enum QUESTEVENT { DUNGEONEVENT, ISSKILL, STAMINA_MOVE, STAMINA_INTERACTION }

/// <summary>
/// BuildWorldMap gives each region except ARENA a map grid, with ANCIENT's grid inside the ancient
/// city.
/// </summary>
public enum REGION { FOREST, CANYON, SNOWLAND, RUIN, VOLCANO, ANCIENT, ARENA }
