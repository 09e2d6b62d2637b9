// Enums that describe a character: job, race, trait type.

public enum JOB
{
	NONE,
	WARRIOR,
	FIGHTER,
	ROGUE,
	RANGER,
	PRIEST,
	MONK,
	CHARMER,
	DRUID,
	TIMETRAVELER,
	KNIGHT,
	MAGE,
	BARD,
	APPARITOR,
	INVOKER,
	FAMILIAR
}

public enum RACE
{
	NONE,
	HUMAN,
	UNDEAD,
	ELEMENTAL,
	CRYPTID,
	TREASURE,
	LODE,
	SUMMON
}

public enum TRAITTYPE { NONE, GROWTH }
