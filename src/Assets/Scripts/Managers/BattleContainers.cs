/*
 * Serializable holders: a list of monster entries, and a record pairing a turn and ID with HP, MP,
 * armor damage and buffs.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ArenaEntry
{
    public List<MonsterEntryData> entries;
}

[System.Serializable]
public class ReversalContainer
{
    public int turn;
    public int ID;
    public int HP;
    public int MP;
    public int armorDamage;
    public List<BuffDebuff> buffs;
}
