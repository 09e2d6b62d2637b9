/*
 * Holds one character archetype as an asset: base stats, per-level growth, skills, passives,
 * drops, allowed equipment and a passive tree. LevelUp turns experience into bar text and fill.
 * CalculateCap, run from the inspector menu on levelUp, fills the experience caps as a geometric
 * series from the first one.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterData : ScriptableObject
{
    public string portraitImg;
    public RACE race;
    public JOB job;
    public SIZE size;
    public int level;

    public int maxActionPoint;
    public int maxHP;
    public int maxMP;
    public int maxArmor;

    public Status status;
    public AdjustAttribute adjust;
    public Resistance resist;
    //---------------
    [System.Serializable]
    public class LevelUp
    {
        public float capMultiply;
        public List<int> cap;

        public int lvHP;
        public int lvMP;
        public float lvArmor;
        public float lvDamage;
        public float lvSpeed;

        public Status status;
        public AdjustAttribute adjust;
        public Resistance resist;
        //--------------------
        public string GetExpText(int exp, int level)
        {
            // cap[level - 1] is the threshold for the current level, so levels 1–9 need nine caps
            // and level 0 would index out of range. Level 10 and above shows the localized Max
            // text.
            if (level < 10)
                return exp + " / " + cap[level - 1];
            else
                return Localization.Get("Max");
        }
        //--------------------
        public float GetExpBarValue(int exp, int level)
        {
            // Fill fraction: 50 exp against a cap of 200 gives 0.25. At level 10 and above the bar
            // is full.
            if (level < 10)
                return (float)exp / cap[level - 1];
            else
                return 1;
        }
    }

    [ContextMenuItem("CalculateCap", "CalculateCap")]
    public LevelUp levelUp;

    [Header("<SkillList>")]
    public List<SkillParameter> skills;

    [Header("<PassiveList>")]
    public List<PassiveData> passives;

    [Header("<BuffList>")]
    public List<BuffDebuff> buffs;

    [Header("<ExploreSkill>")]
    public EXPLORESKILL exploreSkill;

    public GameObject chaPrefab;
    public bool isTalking;

    [Header("<Drop>")]
    public int dropGold;
    public int dropExp;
    public int dropItemNum;
    public float dropItemChance;
    public int dropEquipNum;
    public float dropEquipChance;
    public RARITY dropRarityCap;
    public ItemData fixedDropItem;
    public float fixedDropChance;    

    [Header("<Equipment>")]
    public List<WEAPONTYPE> eq_weapon;
    public List<OFFHANDTYPE> eq_offhand;
    public List<CLOTHESTYPE> eq_clothes;
    public List<ITEMTYPE> eq_slotTypes;

    [Header("<ETC>")]
    public bool isBoss;    
    public List<REGION> regions;
    public ELEMENT attackElement;

    //--------------------------
    [System.Serializable]
    public class PassiveTree
    {
        public List<PassiveData> list;
    }
    public List<PassiveTree> passiveTree;
    //----------------
    public void CalculateCap()
    {
        // cap[0] is kept as the seed, and each later cap is the previous one times capMultiply,
        // truncated: 100 with 1.5 gives 150, 225, 337.
        for (int i = 1; i < levelUp.cap.Count; i++)
        {
            levelUp.cap[i] = (int)(levelUp.cap[i - 1] * levelUp.capMultiply);
        }
    }
    //-----------------
}
