/*
 * Serializable bundle of a tavern hero's data, level, hire cost, trait passives and name index.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class TavernHeroes
{
    public CharacterData data;
    public int level;
    public int hireCost;
    public List<PassiveData> trait = new List<PassiveData>();
    public int heroNameIndex;
}
