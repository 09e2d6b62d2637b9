/*
 * Holds one combatant's live numbers (HP, MP, armor, level, experience, buffs, passives,
 * per-character records) and resolves hits against it. A hit goes through CalculateImpact, which
 * rolls JudgeHit, applies dispels and buff moves, computes element damage, heal, critical and
 * armor, and queues the results as Deal entries on the target and the executer. HP, MP and armor
 * do not change from that queue until SettleDamageHeal sums it, shows popups, updates records and
 * clears it. CalculateBuffDebuff and CheckFellInto run per-turn buff and passive effects through
 * the same queue and through SetActionEvent, which also writes mirrored Friend or Enemy events
 * into every other non-summon character in the battle list. Stats are loaded with ApplyCharacterDB
 * and moved between a battle copy and its hero slot with CopyValues and CopyParameterAfterBattle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// 캐릭터가 가진 스테이터스(능력치)를 계산해주는 클래스
public class CharacterStats : MonoBehaviour
{
	// 기본 정보
	public string characterName;
	public string portraitImg;  // 말풍선에 표시될 초상화 이미지의 이름
	public RACE race;  // 종족
	public JOB job;  // 직업
	public SIZE size;  // 크기
	public CHA_STATE cha_State;  // 생존 상태
	public CHA_POSITION cha_Position;  // 전투 포지션
	public int positionNumber;
	public int level;  // 레벨
	public int exp;  // 경험치
	public int maxActionPoint;  // 최대 전투 개시 신호 횟수
	public int actionPoint;  // 실질적인 전투 개시 신호 횟수
	/// <summary>
	/// Five slots, each read through its data member, which is null for an empty slot. CopyValues
	/// assigns the array reference itself, so a copy and its source share the same array object.
	/// </summary>
	public OwnItem[] equippedItem = new OwnItem[5];  // 파츠 장비

	// 성장치 항목
	[Header("<HP/MP/Armor/Ult>")]
	[SerializeField]
	private int m_maxHP, m_HP;  // 최대 생명력과 생명력
	/// <summary>
	/// Backing fields for maxMP and MP; write through the properties so the clamp and the
	/// proportional rescaling run.
	/// </summary>
	[SerializeField]
	private int m_maxMP, m_MP;  // 최대 마나력과 마나력
	public int maxArmor;  // 최대 방어력(장갑)
	/// <summary>
	/// Stores armor lost, not armor left: the armor property subtracts it from maxArmor, and the
	/// armorDamage setter keeps it between 0 and maxArmor.
	/// </summary>
	[SerializeField]
	private int m_armorDamage;  // 손상된 방어력
	/// <summary>
	/// Added to remaining armor when blocking and when measuring the armor ratio for execution, but
	/// it is not part of m_armorDamage, so hits in this class do not wear it down; ApplyCharacterDB
	/// resets it to 0.
	/// </summary>
	public int additionalArmor;  // 추가 방어력 (버프나 디버프로 인해 바뀌는 방어력)

	// 탐색 스킬
	[Header("<ExploreSkill>")]
	public EXPLORESKILL exploreSkill; // 사용할 수 있는 스킬들

	// AI에 대비한 항목
	[Header("<AI>")]
	public CharacterStats primaryTarget;  // 최우선 타이겟
	public CharacterStats undesiredTarget;  // 기피 대상
	/// <summary>
	/// Set to true by freeze and confuse debuffs, channeling, fear and APPENDAGE passives in
	/// CalculateBuffDebuff, and by dogmatic FELLINTO passives; nothing in this class sets them back
	/// to false.
	/// </summary>
	public bool freezed, confused;  // 행동 불가 (결빙 또는 광소 디버프시)
	public bool isDogmatic;  // 독단 상태 (혼란과 함께 설정됨)

	// 디버프 판정 항목
	[Header("<Calculate>")]
	public bool triggerComa;  // 전투 후 코마를 발동시킬 수 있는 지표
	/// <summary>
	/// Both post-battle flags are cleared by ApplyCharacterDB; within this class triggerComa is
	/// raised only when an expired buff with afterComa detonates.
	/// </summary>
	public bool triggerDead;  // 전투 후 데드를 발동시킬 수 있는 지표

	// 업적 해금 판정을 위한 변수들
	public bool overkilled, oneShotOneKilled;

	// 패시브 발동 기록
	public bool isPlayedOnce;
	/// <summary>
	/// Filled by AddPassiveToTurnBattleContainer, which keeps each passive at most once per list;
	/// no code in this class clears them.
	/// </summary>
	public List<PassiveData> turnPassives;
	public List<PassiveData> battlePassives;

	public bool decoyed;
	/// <summary>
	/// When true, JudgeHit returns a miss before any roll, and CalculateImpact shows the Protected
	/// popup instead of the dodge animation and events.
	/// </summary>
	public bool secured;

	// 연결된 컴포넌트와 캐릭터 참조
	[Header("<Cash>")]
	public CharacterAnimation ChaAni; // 연결된 에니메이션
	public CharacterBattleUI ChaBUI; // 연결된 체력바
	/// <summary>
	/// The persistent stats object that a battle copy writes back to in CopyParameterAfterBattle;
	/// CreatePreviewCharacter points a preview back at its source through it.
	/// </summary>
	public CharacterStats heroSlotStats;  // 소속된 입장 영웅 슬롯
	public CharacterData statsDB;  // 스탯을 가진 파일
	/// <summary>
	/// Decides which side a summon belongs to in the side checks of SettleDamageHeal and
	/// CalculateImpact, and receives forwarded records in SetRecord.
	/// </summary>
	public CharacterStats summonMaker;  // 소환을 진행한 캐릭터
	/// <summary>
	/// Set on the executer at the end of every CalculateImpact that gets past the hit roll.
	/// </summary>
	public CharacterStats lastHitCha;  // 가장 최근에 타격한 캐릭터
	public int ID;  // 전투 순서

	private BattleManager m_BM;
	private GameManager m_GM;
	private AnimationControl m_AC;

	// 이하는 글로벌 변수
	private int finalPhysical;  // 물리 대미지
	/// <summary>
	/// These final* values are scratch space that CalculateImpact rebuilds from the command on
	/// every call; they are fields rather than locals so AdjustFinalDamage can scale them all in
	/// place.
	/// </summary>
	private int finalFire;  // 화염 대미지
	private int finalIce;  // 냉기 대미지
	private int finalLightning;  // 뇌전 대미지
	private int finalLight;  // 빛 대미지
	private int finalDark;  // 어둠 대미지
	private int finalRadiation;  // 방사능 대미지
	private int finalNone;  // 무속성 대미지
	private int finalHeal;  // 힐양
	public int finalDamage;  // 총대미지
	/// <summary>
	/// Armor reduction for the current hit; recomputed only when the command does not penetrate,
	/// and passed into the DAMAGE deal for the Blocked popup.
	/// </summary>
	private int blocked;  // 방어력에 의해 경감된 대미지
	/// <summary>
	/// Starts at the executer's adjust.damageMultiplier on each hit, and bonuses are added rather
	/// than multiplied: 1.0 plus 0.5 plus 0.2 gives 1.7.
	/// </summary>
	private float damageMultiplier;  // CmC 합계로 산출된 대미지 배율
	/// <summary>
	/// Reset to 0 in CalculateImpact before ApplyPassiveWhenCalHit adds passive bonuses to it; the
	/// level difference is added just before the critical roll.
	/// </summary>
	private float criticalBonus;  // CalculateImpact()에서 합계를 산출해 판정에 사용
	private float buffResist;
	/// <summary>
	/// Rebuilt by JudgeHit from the command's toHit plus passive accuracy bonuses.
	/// </summary>
	private float accuracyBonus;  // CalculateImpact()에서 합계를 산출해 판정에 사용
	/// <summary>
	/// Cleared by SettleDamageHeal; while it is false, any resisted buff name produces a Resisted
	/// popup there.
	/// </summary>
	public bool caughtBuff;  // 버프가 걸렸는지 여부

	// 약점을 공격한 캐릭터
	private CharacterStats weakMaker;

	// 디버프 적용 기록
	public int beforeHP, beforeMP;
	/// <summary>
	/// Snapshots for the maxHP and maxMP setters; a beforeHP or beforeMP of 0 means no snapshot has
	/// been taken this frame, and LateUpdate sets all four back to 0.
	/// </summary>
	public int beforeMaxHP, beforeMaxMP;

	// 캐릭터별 기록 (통계·업적용)
	public Dictionary<string, int> records = new Dictionary<string, int>();

	// 처치한 캐릭터 목록
	public List<CharacterStats> killCharacters = new List<CharacterStats>();

	// 저항된 버프
	public List<string> resistedBuffNames = new List<string>();

	// 해제된 버프 
	public List<string> dispelledBuffNames = new List<string>();

	// 활성화된 패시브 수
	private int passiveActivated;

	// 약점 표시
	private string weakPointKey = string.Empty;

	// 버프가 걸린 적 있는 패시브
	private List<PassiveData> activatedPassives = new List<PassiveData>();

	public int maxHP
	{
		get { return m_maxHP; }
		// The first change in a frame snapshots HP and maxHP, and LateUpdate clears that snapshot
		// afterwards. Every later change in the same frame rescales from the snapshot, not from
		// the intermediate value, so two sets in a row act like one.
		set
		{
			// 퍼센테이지로 체력을 조정합니다.
			if (beforeHP == 0) // 단, 퍼센테이지를 산정하는 동작을 딱 한번만 실행합니다
			{
				beforeHP = HP;
				beforeMaxHP = maxHP;
			}

			m_maxHP = value;
			if (m_maxHP <= 0)
			{
				m_maxHP = 1;
			}

			// HP follows the ratio upward but never drops below the snapshot, and the HP setter
			// then clamps it to the new maximum: 50/100 raised to 150 gives 75; lowered to 80 the
			// ratio gives 40, so HP stays 50; lowered to 40 it becomes 40.
			HP = Mathf.RoundToInt((float)beforeHP / beforeMaxHP * m_maxHP);
			if (HP < beforeHP)
			{
				HP = beforeHP;
			}
		}
	}

	/// <summary>
	/// Writes are clamped to 0..maxHP, so when both change, maxHP has to be set first or the new HP
	/// is cut to the old maximum.
	/// </summary>
	public int HP
	{
		get { return m_HP; }
		set
		{
			m_HP = value;
			m_HP = Mathf.Clamp(m_HP, 0, maxHP);
		}
	}

	/// <summary>
	/// Same proportional rule as maxHP, except that a non-positive maximum becomes 0 instead of 1,
	/// so a character can have no MP capacity.
	/// </summary>
	public int maxMP
	{
		get { return m_maxMP; }
		set
		{
			// 퍼센테이지로 마력을 조정합니다.
			if (beforeMP == 0) // 단, 퍼센테이지를 산정하는 동작을 딱 한번만 실행합니다
			{
				beforeMP = MP;
				beforeMaxMP = maxMP;
			}

			m_maxMP = value;
			if (m_maxMP <= 0)
			{
				m_maxMP = 0;
			}

			MP = Mathf.RoundToInt((float)beforeMP / beforeMaxMP * m_maxMP);
			if (MP < beforeMP)
			{
				MP = beforeMP;
			}
		}
	}

	public int MP
	{
		get { return m_MP; }
		set
		{
			m_MP = value;
			m_MP = Mathf.Clamp(m_MP, 0, maxMP);
		}
	}

	/// <summary>
	/// Derived each time it is read: maxArmor 20 with armorDamage 5 gives 15, and the result stays
	/// within 0..maxArmor.
	/// </summary>
	public int armor
	{
		get { return Mathf.Clamp(maxArmor - m_armorDamage, 0, maxArmor); }
	}

	public int armorDamage
	{
		get { return m_armorDamage; }
		set
		{
			// A negative settled armor total raises this value (armor broken); a positive one
			// lowers it (repaired), within 0..maxArmor.
			m_armorDamage = value;
			m_armorDamage = Mathf.Clamp(m_armorDamage, 0, maxArmor);
		}
	}

	// m_BM이 null이면 BattleManager.Instance로 채우는 프로퍼티
	private BattleManager BM
	{
		// Caches the singleton on first use; while no BattleManager instance exists it returns
		// null and tries again on the next access.
		get
		{
			if (m_BM == null && BattleManager.Instance != null)
			{
				m_BM = BattleManager.Instance;
			}
			return m_BM;
		}
		set { m_BM = value; }
	}

	// m_GM도 같은 형태
	private GameManager GM
	{
		// Unlike BM, it assigns GameManager.Instance without a null check, so a null instance is
		// read again on every access.
		get
		{
			if (m_GM == null)
			{
				m_GM = GameManager.Instance;
			}
			return m_GM;
		}
		set { m_GM = value; }
	}

	// m_AC도 같은 형태
	private AnimationControl AC
	{
		// Finds a scene object named AnimationControl by name the first time and caches its
		// component.
		get
		{
			if (m_AC == null)
			{
				m_AC = GameObject.Find("AnimationControl").GetComponent<AnimationControl>();
			}
			return m_AC;
		}
		set { m_AC = value; }
	}

	// 스테이터스 항목은 별도 클래스로 관리 > CharacterData에서 값을 이식
	[Header("<Attributes>")]
	public Status status = new Status();  // 파워, 정확도, 회피, 속도, 치명타율, 연속 기회, 리젠, 흡혈 흡마
	public AdjustAttribute adjust = new AdjustAttribute(); // 대미지 배율, 회복량 배율, 에디 회수량 배율
	/// <summary>
	/// Values are fractions: CalculateImpact scales each element by (1 - resist), and
	/// SetWeakPointKey treats values of -0.25 or lower as a weakness.
	/// </summary>
	public Resistance resist = new Resistance();  // 물리, 화염, 냉기, 뇌전, 빛, 어둠계 대미지, 스턴에 대한 저항

	/// <summary>
	/// Event log read by CheckActionEvent; SetActionEvent appends here and into other characters'
	/// logs, and only ApplyCharacterDB clears it in this class.
	/// </summary>
	[Header("<ActionEvent>")]
	public List<ACTIONEVENT> actionEvents = new List<ACTIONEVENT>();

	// 캐릭터가 가진 스킬
	[Header("<SkillList>")]
	public List<SkillParameter> skills = new List<SkillParameter>();

	// 캐릭터가 가진 모든 패시브
	[Header("<PassiveList>")]
	public List<PassiveData> passives = new List<PassiveData>();

	// 캐릭터가 데이터로 가지고 있는 모든 버프·디버프
	[Header("<BuffList>")]
	public List<BuffDebuff> buffs = new List<BuffDebuff>();

	[SerializeField]  // 컨텍스트 메뉴 실행을 위해 명기
	[ContextMenuItem("SetMentalPassive", "SetMentalPassive")]  // 인스펙터 컨텍스트 메뉴에서 실행하도록
	public Condition condition = new Condition();

	// 이번 판정에서 쌓인 대미지·회복 내역
	private List<Deal> deals = new List<Deal>();

	// 다른 캐릭터의 값을 복사
	public void CopyValues(CharacterStats from)
	{
		// Copies field by field. maxHP and maxMP are set before HP and MP, and maxArmor before
		// armorDamage, so each clamp uses the new maximum. Lists and records go into new
		// containers holding the same elements, condition copies only its percent, and component
		// references such as ChaAni and ChaBUI are copied as they are, which
		// CreatePreviewCharacter then replaces.
		characterName = from.characterName;
		portraitImg = from.portraitImg;
		race = from.race;
		job = from.job;
		size = from.size;
		cha_State = from.cha_State;
		cha_Position = from.cha_Position;
		positionNumber = from.positionNumber;
		level = from.level;
		exp = from.exp;
		maxActionPoint = from.maxActionPoint;
		actionPoint = from.actionPoint;
		equippedItem = from.equippedItem;
		maxHP = from.maxHP;
		HP = from.HP;
		maxMP = from.maxMP;
		MP = from.MP;
		maxArmor = from.maxArmor;
		armorDamage = from.armorDamage;
		additionalArmor = from.additionalArmor;
		status.Copy(from.status);
		adjust.Copy(from.adjust);
		resist.Copy(from.resist);
		actionEvents = new List<ACTIONEVENT>(from.actionEvents);
		skills = new List<SkillParameter>(from.skills);
		passives = new List<PassiveData>(from.passives);
		buffs = new List<BuffDebuff>(from.buffs);
		exploreSkill = from.exploreSkill;
		condition.percent = from.condition.percent;
		primaryTarget = from.primaryTarget;
		undesiredTarget = from.undesiredTarget;
		freezed = from.freezed;
		confused = from.confused;
		triggerComa = from.triggerComa;
		triggerDead = from.triggerDead;
		ChaAni = from.ChaAni;
		ChaBUI = from.ChaBUI;
		heroSlotStats = from.heroSlotStats;
		statsDB = from.statsDB;
		ID = from.ID;
		records = new Dictionary<string, int>(from.records);
	}

	// 전투가 끝난 뒤 영웅 슬롯에 수치를 되돌려 줌
	public void CopyParameterAfterBattle()
	{
		// Familiars have no hero slot to write to and return at once. Any state other than DEAD
		// keeps at least 1 HP in the slot, so a character left at 0 HP but not dead goes back with
		// 1.
		if (job == JOB.FAMILIAR)
		{
			return;
		}

		heroSlotStats.HP = HP;
		if (cha_State != CHA_STATE.DEAD)
		{
			heroSlotStats.HP = Mathf.Clamp(heroSlotStats.HP, 1, heroSlotStats.maxHP);
		}
		heroSlotStats.MP = MP;
		heroSlotStats.armorDamage = armorDamage;
		heroSlotStats.level = level;
		heroSlotStats.exp = exp;
		heroSlotStats.cha_State = cha_State;
		heroSlotStats.condition = condition;
		heroSlotStats.passives = new List<PassiveData>(passives);
		heroSlotStats.records = new Dictionary<string, int>(records);
	}

	/// <summary>
	/// True when any held buff has the FREEZE debuff type; CalculateBuffDebuff uses it on other
	/// characters to pass freeze on through APPENDAGE passives.
	/// </summary>
	public bool CheckFREEZE()
	{
		for (int i = 0; i < buffs.Count; i++)
		{
			if (buffs[i].debuffType == DEBUFFTYPE.FREEZE)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// cap is indexed by level - 1, so cap[0] is the experience needed to leave level 1. The loop
	/// can grant several levels at once and stops at 10: at level 2 with exp 350 and caps of 300
	/// and 500 at indexes 1 and 2, one UpLevel reaches level 3, then 350 &lt; 500 ends the loop.
	/// </summary>
	public bool CheckLevelUp()
	{
		if (exp >= statsDB.levelUp.cap[level - 1] && level < 10)
		{
			while (exp >= statsDB.levelUp.cap[level - 1] && level < 10)
			{
				UpLevel();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Besides raising the level (capped at 10), each call lifts condition to 100 when it is lower,
	/// and the level-10 achievement is unlocked on every call that ends at level 10 or more.
	/// </summary>
	public void UpLevel()
	{
		if (level < 10)
		{
			level++;
		}

		if (condition.percent < 100)
		{
			condition.AdjustCondition(100, this, true, false);
		}

		if (level >= 10)
		{
			RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.HERO_Reached10Level);
		}
	}

	// 아직 가지지 않은 종류의 특성을 무작위로 하나 추가
	public PassiveData AddRandomTrait()
	{
		// Candidates are non-permanent trait passives from the global database. Any candidate
		// sharing a traitType with an owned passive is removed, walking backwards so removals do
		// not skip entries. Returns null when nothing is left; otherwise one candidate is picked
		// uniformly, added through its AddPassive, and returned.
		List<PassiveData> candidates = new List<PassiveData>();
		for (int i = 0; i < GM.passiveDB.Count; i++)
		{
			if (GM.passiveDB[i].traitType != TRAITTYPE.NONE && !GM.passiveDB[i].isPermanent)
			{
				candidates.Add(GM.passiveDB[i]);
			}
		}

		for (int i = candidates.Count - 1; i >= 0; i--)
		{
			for (int j = 0; j < passives.Count; j++)
			{
				if (candidates[i].traitType == passives[j].traitType)
				{
					candidates.Remove(candidates[i]);
					break;
				}
			}
		}

		if (candidates.Count <= 0)
		{
			return null;
		}

		int pick = UnityEngine.Random.Range(0, candidates.Count);
		candidates[pick].AddPassive(this);
		return candidates[pick];
	}

	/// <summary>
	/// Needs level 3 or more and fewer than 5 owned passives with a trait type; level 4 with 5
	/// traits returns false.
	/// </summary>
	public bool CheckTraitLearnable()
	{
		if (level < 3)
		{
			return false;
		}

		int traitCount = 0;
		for (int i = 0; i < passives.Count; i++)
		{
			if (passives[i].traitType != TRAITTYPE.NONE)
			{
				traitCount++;
			}
		}

		if (traitCount >= 5)
		{
			return false;
		}
		return true;
	}

	// 쌓인 대미지·회복 내역을 정산해 수치를 반영하고 표시함
	public int SettleDamageHeal(bool isUltimate = false)
	{
		// Runs after the hits of an action have queued their deals; it is the place where queued
		// deals become HP, MP and armor changes.
		Transform barTrans = ChaBUI.barPosition.transform;
		int totalHP = 0;
		int totalMP = 0;
		int totalArmor = 0;
		int totalBlocked = 0;
		bool hadArmor = false;
		bool armorDamaged = false;
		bool wasDamaged = false;
		bool wasCritical = false;
		bool wasPenetrated = false;

		// Armor state is captured before anything is applied: the Breaked popup and ArmorBroke
		// record need armor to have been left when the batch began, and the Repaired popup needs
		// it to have been damaged.
		if (armor != 0)
		{
			hadArmor = true;
		}
		if (armor != maxArmor)
		{
			armorDamaged = true;
		}

		for (int i = 0; i < deals.Count; i++)
		{
			if (deals[i].cha != null && deals[i].amount != 0)
			{
				CharacterStats dealer = deals[i].cha;
				// A dealer counts as the player side when it is human, a summon of a human, or a
				// familiar; only those feed the global game records.
				bool isPlayerSide = dealer.race == RACE.HUMAN || (dealer.race == RACE.SUMMON && dealer.summonMaker.race == RACE.HUMAN) || dealer.job == JOB.FAMILIAR;

				switch (deals[i].param)
				{
					case PARAMETER.HP:
						{
							int healed = deals[i].amount;
							// Records count only the heal that fits under maxHP, measured before
							// this batch is applied: at 90/100 HP a 30 heal records 10 Healed,
							// while MaxHeal compares the full 30.
							if (maxHP - HP < healed)
							{
								healed = maxHP - HP;
							}
							dealer.SetRecord("Healed", healed, false);
							if (dealer.GetRecord("MaxHeal") < deals[i].amount)
							{
								dealer.SetRecord("MaxHeal", deals[i].amount, true);
							}
							if (isPlayerSide)
							{
								GM.SetGameRecord("Healed", healed, false);
								if (GM.GetGameRecord("MaxHeal") < deals[i].amount)
								{
									GM.SetGameRecord("MaxHeal", deals[i].amount, true);
								}
							}
						}
						break;
					case PARAMETER.MP:
						break;
					case PARAMETER.ARMOR:
						if (deals[i].amount < 0 && hadArmor)
						{
							dealer.SetRecord("ArmorBroke", Mathf.Abs(deals[i].amount), false);
							GM.SetGameRecord("ArmorBroke", Mathf.Abs(deals[i].amount), false);
						}
						break;
					case PARAMETER.DAMAGE:
						{
							// DealtDamage is capped at current HP, while MaxDamage uses the
							// uncapped amount; the global damage records skip human targets.
							int dealt = deals[i].amount;
							if (HP < dealt)
							{
								dealt = HP;
							}
							dealer.SetRecord("DealtDamage", dealt, false);
							if (dealer.GetRecord("MaxDamage") < deals[i].amount)
							{
								dealer.SetRecord("MaxDamage", deals[i].amount, true);
							}
							if (race != RACE.HUMAN && isPlayerSide)
							{
								GM.SetGameRecord("DealtDamage", dealt, false);
								if (GM.GetGameRecord("MaxDamage") < deals[i].amount)
								{
									GM.SetGameRecord("MaxDamage", deals[i].amount, true);
								}
							}
						}
						break;
				}
			}
			// Blocked armor is summed from every deal, whether or not it had a dealer or a nonzero
			// amount.
			totalBlocked += deals[i].blocked;
		}

		wasDamaged = deals.Exists(x => x.param == PARAMETER.DAMAGE);
		wasCritical = deals.Exists(x => x.wasCriticaled);
		wasPenetrated = deals.Exists(x => x.wasPenetrated);

		// Net HP change is heals minus damage: a 30 heal and a 50 hit give -20, shown as a red 20.
		// When heals outweigh damage the green branch runs, and the damage-only steps below (kill
		// checks, records, buff reactions) are skipped.
		totalHP = GetTotalDeal(PARAMETER.HP) - GetTotalDeal(PARAMETER.DAMAGE);
		totalMP = GetTotalDeal(PARAMETER.MP);
		totalArmor = GetTotalDeal(PARAMETER.ARMOR);

		string text = string.Empty;
		if (totalHP > 0)
		{
			text = totalHP.ToString();
			if (wasCritical)
			{
				text = text + " " + Localization.Get("Crit", true);
				GM.lightCon.MainLightBlink(1f, Color.green);
			}
			UIManager.Instance.PopupNumber(text, barTrans, TEXTCOLOR.GREEN, 1, string.Empty, false);
		}
		else if (wasDamaged)
		{
			text = Mathf.Abs(totalHP).ToString();
			if (wasCritical)
			{
				text = text + " " + Localization.Get("Crit", true);
				GM.lightCon.MainLightBlink(1f, Color.red);
			}
			UIManager.Instance.PopupNumber(text, barTrans, TEXTCOLOR.RED, 1, string.Empty, false);

			// Set by SetWeakPointKey during CalculateImpact; the popup uses the element name as
			// its localization key.
			if (weakPointKey != string.Empty)
			{
				UIManager.Instance.PopupNumber(Localization.Get("WeakPoint", true) + "!(" + Localization.Get(weakPointKey, true) + ")", barTrans, TEXTCOLOR.PURPLE, 3, weakPointKey, true);
				if (weakMaker != null && weakMaker.race == RACE.HUMAN)
				{
					GM.SetGameRecord("WeakPointHitted", 1, false);
				}
			}

			if (totalHP < 0)
			{
				// The kill check compares against HP before this batch is applied, and adds the
				// dealer of each DAMAGE deal in the batch to killCharacters, once per deal.
				if (Mathf.Abs(totalHP) >= HP)
				{
					for (int i = 0; i < deals.Count; i++)
					{
						if (deals[i].param == PARAMETER.DAMAGE)
						{
							killCharacters.Add(deals[i].cha);
						}
					}

					// Overkill needs at least twice the remaining HP and at least 40% of maxHP: at
					// 30/100 HP a 70 hit qualifies (70 ≥ 60 and 70 ≥ 40), while at 10/100 a 25 hit
					// fails the 40 floor.
					if (Mathf.Abs(totalHP) >= HP * 2 && Mathf.Abs(totalHP) >= Mathf.RoundToInt(maxHP * 0.4f) && !overkilled)
					{
						overkilled = true;
					}

					// A one-shot kill is a hit of at least maxHP on a character with no GotDamage
					// record, so this has to be checked before SetRecord below writes GotDamage.
					if (Mathf.Abs(totalHP) >= maxHP && GetRecord("GotDamage") == 0 && !oneShotOneKilled)
					{
						oneShotOneKilled = true;
					}
				}

				// Human targets add to the global damage-taken record; other targets may unlock a
				// burst-damage achievement, tested at -300 first so the larger one wins.
				if (race == RACE.HUMAN)
				{
					GM.SetGameRecord("GotDamage", Mathf.Abs(totalHP), false);
				}
				else if (totalHP <= -300)
				{
					RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_Damage300atOnce);
				}
				else if (totalHP <= -100)
				{
					RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_Damage100atOnce);
				}

				SetRecord("GotDamage", Mathf.Abs(totalHP), false);
				SetActionEvent(ACTOR.Self, false, HAPPEN.Damage, CATEGORY.NONE);

				// Every held buff accumulates the damage taken while it is held; the destroyDamage
				// check below compares against this sum.
				foreach (BuffDebuff buff in buffs)
				{
					buff.gainedDamage += Mathf.Abs(totalHP);
				}

				// 피격 시 해제되는 버프
				for (int i = buffs.Count - 1; i >= 0; i--)
				{
					// Buffs with a self, received, Damage destroy condition are dispelled here;
					// CheckFellInto skips that combination, so it is handled only when damage is
					// actually settled.
					if (buffs[i].destroyConditions != null)
					{
						for (int j = 0; j < buffs[i].destroyConditions.Count; j++)
						{
							if (buffs[i].destroyConditions[j].actor == ACTOR.Self && !buffs[i].destroyConditions[j].isGive && buffs[i].destroyConditions[j].happen == HAPPEN.Damage)
							{
								buffs[i].Dispel(this, this);
								break;
							}
						}
					}
				}

				// 일정 대미지를 받으면 파괴되는 버프
				for (int i = buffs.Count - 1; i >= 0; i--)
				{
					// A buff with a damage cap breaks once accumulated damage reaches it:
					// destroyDamage 50 with 30 taken earlier and 25 now gives 55, so it detonates
					// first when flagged and is then destroyed.
					if (buffs[i].destroyDamage > 0 && buffs[i].gainedDamage >= buffs[i].destroyDamage)
					{
						if (buffs[i].isDetonateWhenDispel)
						{
							buffs[i].Detonate(this, false);
						}
						buffs[i].DestroyBuff();
					}
				}
			}
		}

		if (wasCritical)
		{
			if (race == RACE.HUMAN)
			{
				GM.SetGameRecord("GotCritical", 1, false);
			}
			SetRecord("GotCritical", 1, false);
		}

		if (totalMP > 0)
		{
			UIManager.Instance.PopupNumber(totalMP.ToString(), barTrans, TEXTCOLOR.CYAN, 1, string.Empty, false);
		}
		else if (totalMP < 0)
		{
			UIManager.Instance.PopupNumber(Mathf.Abs(totalMP).ToString(), barTrans, TEXTCOLOR.BLUE, 1, string.Empty, false);
		}

		// Armor popups take priority; only when the armor total is zero does a damaged batch show
		// Penetrated or the Blocked amount.
		if (totalArmor != 0)
		{
			if (totalArmor > 0 && armorDamaged)
			{
				UIManager.Instance.PopupNumber(totalArmor + " " + Localization.Get("Repaired", true), barTrans, TEXTCOLOR.YELLOW, 2, string.Empty, false);
			}
			else if (totalArmor < 0 && hadArmor)
			{
				UIManager.Instance.PopupNumber(Mathf.Abs(totalArmor) + " " + Localization.Get("Breaked", true), barTrans, TEXTCOLOR.ORANGE, 2, string.Empty, false);
			}
		}
		else if (wasDamaged)
		{
			if (wasPenetrated)
			{
				UIManager.Instance.PopupNumber(Localization.Get("Penetrated", true), barTrans, TEXTCOLOR.ORANGE, 2, string.Empty, false);
			}
			else if (totalBlocked > 0)
			{
				UIManager.Instance.PopupNumber(totalBlocked + " " + Localization.Get("Blocked", true), barTrans, TEXTCOLOR.YELLOW, 2, string.Empty, false);
			}
		}

		// Duplicates are removed so a buff resisted on several hits shows once; the Resisted popup
		// is suppressed when some buff did land.
		resistedBuffNames = resistedBuffNames.Distinct().ToList();
		if (!caughtBuff && resistedBuffNames.Count > 0)
		{
			UIManager.Instance.PopupNumber(Localization.Get("Resisted", true), ChaBUI.barPosition, TEXTCOLOR.WHITE, 3, string.Empty, false);
		}

		dispelledBuffNames = dispelledBuffNames.Distinct().ToList();
		// Up to three dispelled buffs are named one by one; four or more collapse into a single
		// summary popup.
		if (dispelledBuffNames.Count <= 3)
		{
			for (int i = 0; i < dispelledBuffNames.Count; i++)
			{
				UIManager.Instance.PopupNumber(Localization.Get(dispelledBuffNames[i], true) + " " + Localization.Get("Dispelled", true), ChaBUI.barPosition, TEXTCOLOR.WHITE, 3, string.Empty, false);
			}
		}
		else
		{
			UIManager.Instance.PopupNumber(Localization.Get("VariousBuffsDispelled", true), ChaBUI.barPosition, TEXTCOLOR.WHITE, 3, string.Empty, false);
		}

		// Totals are applied only now, after all popups and records; the setters clamp HP and MP
		// to their ranges, and a positive armor total lowers armorDamage, repairing armor.
		HP += totalHP;
		MP += totalMP;
		armorDamage -= totalArmor;

		// Clearing the batch state lets the next action start empty; the return value is the net
		// HP change before clamping.
		deals.Clear();
		resistedBuffNames.Clear();
		dispelledBuffNames.Clear();
		caughtBuff = false;
		weakPointKey = string.Empty;
		weakMaker = null;

		return totalHP;
	}

	// 커맨드가 이 캐릭터에게 적중했을 때의 효과를 계산
	public void CalculateImpact(CommandControl CmC, int targetIndex)
	{
		// Resolves one command against this target. Most results are queued as deals on this
		// character and on the executer, so SettleDamageHeal has to run later for HP, MP and armor
		// to change; the HP/MP flip, MERGE, action points and buffs take effect at once.
		Transform barTrans = ChaBUI.barPosition.transform;
		bool isCritical = false;
		bool isPenetrated = false;
		CharacterStats executer = CmC.commandExecuter;

		// On a miss nothing further runs: no dispels, buffs or deals. A secured target shows
		// Protected and skips the dodge animation, sound, miss counter and events.
		if (!JudgeHit(CmC))
		{
			if (!secured)
			{
				if (!ChaAni.CheckSuperArmor())
				{
					ChaAni.animator.SetTrigger("Dodge");
				}
				UIManager.Instance.PopupNumber(Localization.Get("Dodge", true), barTrans, TEXTCOLOR.ORANGE, 1, string.Empty, false);
				SoundManager.Instance.PlaySound("Dodge");

				if (GM.gameFlow == GameFlow.Battle)
				{
					// projectiles is indexed by the target's index; a missed projectile keeps
					// moving while a hit one sticks at the hit position.
					if (GM.projectiles.Count > 0 && GM.projectiles[targetIndex] != null)
					{
						GM.projectiles[targetIndex].MoveForward();
					}

					// The miss streak grows on each miss in battle and is reset to zero by any
					// hit; reaching five unlocks an achievement.
					BattleManager.Instance.playerAttackMissed++;
					if (BattleManager.Instance.playerAttackMissed >= 5)
					{
						RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_Missed5Times);
					}
				}

				executer.SetActionEvent(ACTOR.Self, true, HAPPEN.Dodge, CATEGORY.NONE);
				SetActionEvent(ACTOR.Self, false, HAPPEN.Dodge, CATEGORY.NONE);

				// Dodging a breath skill used by one of two specific executers unlocks an
				// achievement.
				if (CmC.skill.skillName.Contains("Breath"))
				{
					if (executer.characterName == "Astarte" || executer.characterName == "Enyalius")
					{
						RecordManager.Instance.UnlockAchievement(RecordManager.AchievementID.BATTLE_EvadeDragonBreath);
					}
				}
			}
			else
			{
				UIManager.Instance.PopupNumber(Localization.Get("Protected", true), barTrans, TEXTCOLOR.ORANGE, 1, string.Empty, false);
			}
			return;
		}

		if (GM.gameFlow == GameFlow.Battle)
		{
			if (GM.projectiles.Count > 0 && GM.projectiles[targetIndex] != null)
			{
				GM.projectiles[targetIndex].StickToHitPosition();
			}
			BattleManager.Instance.playerAttackMissed = 0;
		}

		// 해제
		int dispelCount = DispelBuff(CmC.dispels, barTrans);
		// Physical commands also apply the dispel lists of the executer's enchant buffs; the
		// combined count later raises damage through dispelSuccessRatio.
		if (CmC.element == ELEMENT.PHYSICAL)
		{
			for (int i = 0; i < executer.buffs.Count; i++)
			{
				if (executer.buffs[i].buffType == BUFFTYPE.ENCHANT)
				{
					dispelCount += DispelBuff(executer.buffs[i].enchantDispels, barTrans);
				}
			}
		}

		// Every buff on this target carrying the command's target buff name is destroyed, not only
		// the first.
		if (CmC.isDeleteTargetBuff && CmC.targetBuff != null)
		{
			for (int i = buffs.Count - 1; i >= 0; i--)
			{
				if (buffs[i].buffName == CmC.targetBuff.buffName)
				{
					if (buffs[i].isDetonateWhenDispel)
					{
						buffs[i].Detonate(this, false);
					}
					buffs[i].DestroyBuff();
				}
			}
		}

		// 버프·디버프 옮기기
		if (CmC.scapegoat && this != executer && HP > 0)
		{
			// Scapegoat moves buffs from this target to the executer. Channeling and ultimate
			// buffs stay, and so do undispelable ones when the command also deletes. Damage or
			// buff commands move only BUFF-category buffs and stop after the first when the two
			// differ in race; other commands move every other category. The original is dispelled
			// only with isDeleteTargetBuff; otherwise it is copied.
			for (int i = buffs.Count - 1; i >= 0; i--)
			{
				if (buffs[i].buffType == BUFFTYPE.CHANNELING || buffs[i].isUltimateBuff)
				{
					continue;
				}
				if (CmC.isDeleteTargetBuff && !buffs[i].dispelable)
				{
					continue;
				}

				if (CmC.attackType == ATTACKTYPE.BUFF || CmC.attackType == ATTACKTYPE.DAMAGE)
				{
					if (buffs[i].category == CATEGORY.BUFF)
					{
						buffs[i].InstantBuff(executer, buffs[i].maker, CmC.buffPowerRatio, executer.ChaBUI.barPosition.transform, false, buffs[i].stack, true);
						if (CmC.isDeleteTargetBuff)
						{
							buffs[i].Dispel(buffs[i].cha, this);
						}
						if (executer.race != race)
						{
							break;
						}
					}
				}
				else if (buffs[i].category != CATEGORY.BUFF)
				{
					buffs[i].InstantBuff(executer, buffs[i].maker, CmC.buffPowerRatio, executer.ChaBUI.barPosition.transform, false, buffs[i].stack, true);
					if (CmC.isDeleteTargetBuff)
					{
						buffs[i].Dispel(buffs[i].cha, this);
					}
				}
			}
		}

		// 지속시간 조정
		if (CmC.addBuffDuration != 0)
		{
			// Duration changes skip fixed-duration buffs, and the popup appears only if at least
			// one buff changed.
			bool added = false;
			for (int i = 0; i < buffs.Count; i++)
			{
				if (buffs[i].category == CATEGORY.BUFF && !buffs[i].isDurationFixed)
				{
					buffs[i].duration += CmC.addBuffDuration;
					added = true;
				}
			}
			if (added)
			{
				UIManager.Instance.PopupNumber(Localization.Get("BuffDurationHasAdded", true), ChaBUI.barPosition.transform, TEXTCOLOR.GREEN, 3, string.Empty, false);
			}
		}

		if (CmC.addDebuffDuration != 0)
		{
			bool changed = false;
			for (int i = 0; i < buffs.Count; i++)
			{
				if (buffs[i].category != CATEGORY.BUFF && !buffs[i].isDurationFixed)
				{
					buffs[i].duration += CmC.addDebuffDuration;
					changed = true;
				}
			}
			if (changed)
			{
				// The sign of the debuff change picks the popup: positive lengthens debuffs,
				// negative shortens them.
				if (CmC.addDebuffDuration > 0)
				{
					UIManager.Instance.PopupNumber(Localization.Get("DebuffDurationHasAdded", true), ChaBUI.barPosition.transform, TEXTCOLOR.RED, 3, string.Empty, false);
				}
				else
				{
					UIManager.Instance.PopupNumber(Localization.Get("DebuffDurationHasReduced", true), ChaBUI.barPosition.transform, TEXTCOLOR.GREEN, 3, string.Empty, false);
				}
			}
		}

		if (GM.gameFlow == GameFlow.Battle)
		{
			ChaBUI.HPbar.buffGrid.enabled = false;
			ChaBUI.HPbar.buffGrid.enabled = true;
		}

		// 근접 공격에 대한 보호막 반응
		if (CmC.targetRange == TARGETRANGE.MELEE)
		{
			// Each melee hit uses up one charge of every shield buff. A shield debuff may land on
			// the attacker, stunning it when its category is STUN, or its name goes into the
			// attacker's resistedBuffNames. Positive shield power queues damage on the attacker,
			// or a heal for the HEAL element. A shield at zero charges is destroyed, detonating
			// first when flagged.
			for (int i = buffs.Count - 1; i >= 0; i--)
			{
				if (buffs[i].buffType != BUFFTYPE.SHIELD)
				{
					continue;
				}

				if (buffs[i].shieldDebuff != null)
				{
					if (buffs[i].shieldDebuff.JudgeBuffChance(buffs[i].shieldDebuffChance, executer, this, 1))
					{
						buffs[i].shieldDebuff.InstantBuff(executer, this, 0f, executer.ChaBUI.barPosition, false, 1, false);
						if (buffs[i].shieldDebuff.category == CATEGORY.STUN)
						{
							// The attacker's animator is reset before the stun trigger and bool
							// are set, and the action end is delayed by 0.5 seconds.
							executer.ChaAni.animator.Rebind();
							executer.ChaAni.animator.SetTrigger("Stun");
							executer.ChaAni.animator.SetBool("StunBool", true);
							AC.DelayedActionEnd(0.5f);
						}
					}
					else
					{
						executer.resistedBuffNames.Add(buffs[i].buffName);
					}
				}

				if (buffs[i].power > 0)
				{
					if (buffs[i].element != ELEMENT.HEAL)
					{
						iTween.ShakePosition(executer.gameObject, iTween.Hash("x", 0.1, "time", 0.1));
						executer.SetDeal(buffs[i].CalculateDamage(executer));
					}
					else if (buffs[i].power > 0)
					{
						executer.SetDeal(PARAMETER.HP, buffs[i].power, this, 0, false, false);
					}
				}

				buffs[i].shieldNumber--;
				if (buffs[i].shieldEffect != null)
				{
					GM.PopEffect(buffs[i].shieldEffect, executer.ChaAni.hitPosition, executer.transform.localScale, true);
				}

				if (buffs[i].shieldNumber <= 0)
				{
					if (buffs[i].isDetonateWhenDispel)
					{
						buffs[i].Detonate(this, false);
					}
					buffs[i].DestroyBuff();
				}
			}
		}

		// Base powers come from the command; everything after this point scales or replaces them
		// for this target only, so each target of a command starts from the same base.
		finalPhysical = CmC.powPhysical;
		finalFire = CmC.powFire;
		finalIce = CmC.powIce;
		finalLightning = CmC.powLightning;
		finalLight = CmC.powLight;
		finalDark = CmC.powDark;
		finalRadiation = CmC.powRadiation;
		finalNone = CmC.powNone;
		finalHeal = CmC.powHeal;
		damageMultiplier = executer.adjust.damageMultiplier;
		criticalBonus = 0f;

		// 인챈트로 물리 대미지를 속성 대미지로 바꿈
		for (int i = 0; i < executer.buffs.Count; i++)
		{
			// An enchant moves the whole physical part into its element; with two enchants the
			// first in the list takes it all and the next finds 0. An enchant with penetrate makes
			// a physical command ignore armor.
			if (executer.buffs[i].buffType != BUFFTYPE.ENCHANT)
			{
				continue;
			}

			switch (executer.buffs[i].element)
			{
				case ELEMENT.FIRE:
					finalFire += finalPhysical;
					finalPhysical = 0;
					break;
				case ELEMENT.ICE:
					finalIce += finalPhysical;
					finalPhysical = 0;
					break;
				case ELEMENT.LIGHTNING:
					finalLightning += finalPhysical;
					finalPhysical = 0;
					break;
				case ELEMENT.LIGHT:
					finalLight += finalPhysical;
					finalPhysical = 0;
					break;
				case ELEMENT.DARK:
					finalDark += finalPhysical;
					finalPhysical = 0;
					break;
				case ELEMENT.RADIATION:
					finalRadiation += finalPhysical;
					finalPhysical = 0;
					break;
			}

			if (executer.buffs[i].penetrate && CmC.element == ELEMENT.PHYSICAL)
			{
				CmC.penetrate = true;
			}
		}

		// Each successful dispel adds dispelSuccessRatio to the multiplier: 2 dispels at 0.25 add
		// 0.5.
		if (CmC.dispelSuccessRatio != 0f && dispelCount > 0)
		{
			damageMultiplier += CmC.dispelSuccessRatio * dispelCount;
		}

		// If this target was just revived by the command's coma dispel, the executer is logged as
		// the giver of that revive.
		if (CmC.dispels.Contains(CATEGORY.COMA) && CheckActionEvent(ACTOR.Self, false, HAPPEN.Revive, CATEGORY.NONE))
		{
			executer.SetActionEvent(ACTOR.Self, true, HAPPEN.Revive, CATEGORY.NONE);
		}

		// 처형 판정
		if (CmC.exeDamageRatio != 0f)
		{
			// The execution bonus applies when the HP ratio is at or below the threshold, or at or
			// above it when exeHPOver is set: at 30/100 HP with exeHPRatio 0.3, the ratio 0.3
			// qualifies. With no HP threshold the armor ratio, including additionalArmor, is
			// tested the same way, and a target with no armor left qualifies when the armor
			// threshold is 0.
			if (CmC.exeHPRatio != 0f)
			{
				float hpRatio = (float)HP / maxHP;
				if ((hpRatio <= CmC.exeHPRatio && !CmC.exeHPOver) || (hpRatio >= CmC.exeHPRatio && CmC.exeHPOver))
				{
					damageMultiplier += CmC.exeDamageRatio;
				}
			}
			else
			{
				float armorRatio = (float)(armor + additionalArmor) / maxArmor;
				if ((armorRatio <= CmC.exeArmorRatio && !CmC.exeHPOver) || (armorRatio >= CmC.exeArmorRatio && CmC.exeHPOver))
				{
					damageMultiplier += CmC.exeDamageRatio;
				}
				else if (armor + additionalArmor <= 0 && CmC.exeArmorRatio == 0f)
				{
					damageMultiplier += CmC.exeDamageRatio;
				}
			}
		}

		// buffsBonus is added once per beneficial buff on the target and debuffsBonus once per
		// buff of any other category; 3 debuffs at 0.1 add 0.3.
		if (CmC.buffsBonus > 0f)
		{
			for (int i = 0; i < buffs.Count; i++)
			{
				if (buffs[i].category == CATEGORY.BUFF)
				{
					damageMultiplier += CmC.buffsBonus;
				}
			}
		}

		if (CmC.debuffsBonus > 0f)
		{
			for (int i = 0; i < buffs.Count; i++)
			{
				if (buffs[i].category != CATEGORY.BUFF)
				{
					damageMultiplier += CmC.debuffsBonus;
				}
			}
		}

		// Worked order: multiplier 1.0, execution +0.5 and two debuffs at 0.1 give 1.7, so 100
		// physical becomes 170 before resistances.
		damageMultiplier += ApplyPassiveWhenCalHit(executer.passives);
		AdjustFinalDamage(damageMultiplier);

		bool hasElementDamage = false;
		// Checked before resistances, so a hit whose element damage is fully resisted still queues
		// a zero DAMAGE deal and counts as damage for events, popups and buff reactions.
		if (finalPhysical > 0 || finalFire > 0 || finalIce > 0 || finalLightning > 0 || finalLight > 0 || finalDark > 0 || finalRadiation > 0)
		{
			hasElementDamage = true;
		}

		// A positive absoluteHP replaces the heal amount outright; a negative one is written into
		// finalNone as it is, after the multiplier step.
		if (CmC.absoluteHP > 0)
		{
			finalHeal = CmC.absoluteHP;
		}
		else if (CmC.absoluteHP < 0)
		{
			finalNone = CmC.absoluteHP;
		}

		// 저항 반영
		finalPhysical = Mathf.RoundToInt(finalPhysical * (1f - resist.physical));
		// Each element is scaled by 1 minus its resistance and floored at 0: resist 0.2 turns 170
		// into 136, resist -0.5 turns 100 into 150, and resist 1 or more cancels the element.
		if (finalPhysical < 0)
		{
			finalPhysical = 0;
		}
		finalFire = Mathf.RoundToInt(finalFire * (1f - resist.fire));
		if (finalFire < 0)
		{
			finalFire = 0;
		}
		finalIce = Mathf.RoundToInt(finalIce * (1f - resist.ice));
		if (finalIce < 0)
		{
			finalIce = 0;
		}
		finalLightning = Mathf.RoundToInt(finalLightning * (1f - resist.lightning));
		if (finalLightning < 0)
		{
			finalLightning = 0;
		}
		finalLight = Mathf.RoundToInt(finalLight * (1f - resist.light));
		if (finalLight < 0)
		{
			finalLight = 0;
		}
		finalDark = Mathf.RoundToInt(finalDark * (1f - resist.dark));
		if (finalDark < 0)
		{
			finalDark = 0;
		}
		finalRadiation = Mathf.RoundToInt(finalRadiation * (1f - resist.radiation));
		if (finalRadiation < 0)
		{
			finalRadiation = 0;
		}
		// Heal received adds a share of the heal: 40 heal with healRecieved 0.25 becomes 50.
		finalHeal += Mathf.RoundToInt(finalHeal * adjust.healRecieved);
		if (finalHeal < 0)
		{
			finalHeal = 0;
		}

		// The weak point is cleared, then set by each element that still deals damage against a
		// resist of -0.25 or lower; each call overwrites the last, so the last qualifying element
		// in this order is shown.
		weakPointKey = string.Empty;
		weakMaker = null;
		SetWeakPointKey(ELEMENT.PHYSICAL, finalPhysical, executer);
		SetWeakPointKey(ELEMENT.FIRE, finalFire, executer);
		SetWeakPointKey(ELEMENT.ICE, finalIce, executer);
		SetWeakPointKey(ELEMENT.LIGHTNING, finalLightning, executer);
		SetWeakPointKey(ELEMENT.LIGHT, finalLight, executer);
		SetWeakPointKey(ELEMENT.DARK, finalDark, executer);
		SetWeakPointKey(ELEMENT.RADIATION, finalRadiation, executer);

		finalDamage = finalPhysical + finalFire + finalIce + finalLightning + finalLight + finalDark + finalNone + finalRadiation;

		// divide replaces the summed damage with a share of current HP, halved for bosses: 200 HP
		// with divide 0.25 gives 50, or 25 on a boss. It applies only when some damage was already
		// present.
		if (CmC.divide > 0f && finalDamage > 0)
		{
			if (statsDB.isBoss)
			{
				finalDamage = Mathf.RoundToInt(HP * CmC.divide * 0.5f);
			}
			else
			{
				finalDamage = Mathf.RoundToInt(HP * CmC.divide);
			}
		}

		// With isRatioMaxHP, ratioNone and ratioHeal replace damage and heal with fractions of
		// maxHP, discarding the element results above.
		if (CmC.isRatioMaxHP)
		{
			if (CmC.ratioNone != 0f)
			{
				finalDamage = Mathf.RoundToInt(maxHP * CmC.ratioNone);
			}
			if (CmC.ratioHeal != 0f)
			{
				finalHeal = Mathf.RoundToInt(maxHP * CmC.ratioHeal);
			}
		}

		// 아이템 사용 패시브
		if (CmC.item != null && GM.gameFlow == GameFlow.Battle)
		{
			// ITEMHANDLE passives on the executer raise damage and heal from item commands in
			// battle by their summed damageMultiplier; the same ratio is applied again to the
			// queued MP deals further down.
			float itemRatio = 0f;
			for (int i = 0; i < executer.passives.Count; i++)
			{
				if (executer.passives[i].passiveType == PASSIVETYPE.ITEMHANDLE)
				{
					itemRatio += executer.passives[i].damageMultiplier;
				}
			}
			if (itemRatio != 0f)
			{
				finalDamage += Mathf.RoundToInt(finalDamage * itemRatio);
				finalHeal += Mathf.RoundToInt(finalHeal * itemRatio);
			}
		}

		// 치명타 판정
		if (CmC.attackType != ATTACKTYPE.BUFF && CmC.attackType != ATTACKTYPE.DEBUFF && (finalDamage != 0 || finalHeal != 0))
		{
			// Critical chance is toCritical plus passive bonuses plus 0.1 per level the executer
			// has over this target: toCritical 0.1 from a level 5 executer on a level 3 target
			// gives 0.3, and a roll of 0.3 or less crits. Pure buff or debuff commands, and hits
			// with no damage and no heal, skip the roll.
			float roll = UnityEngine.Random.Range(0f, 1f);
			criticalBonus += (executer.level - level) * 0.1f;
			if (CmC.toCritical + criticalBonus >= roll)
			{
				isCritical = true;
				// The critical multiplier is the executer's criticalRate and applies to both
				// damage and heal, before armor.
				finalDamage = Mathf.RoundToInt(finalDamage * executer.status.criticalRate);
				finalHeal = Mathf.RoundToInt(finalHeal * executer.status.criticalRate);
				executer.SetActionEvent(ACTOR.Self, true, HAPPEN.Critical, CATEGORY.NONE);
				SetActionEvent(ACTOR.Self, false, HAPPEN.Critical, CATEGORY.NONE);

				if (executer.race == RACE.HUMAN || (executer.race == RACE.SUMMON && executer.summonMaker.race == RACE.HUMAN) || executer.job == JOB.FAMILIAR)
				{
					GM.SetGameRecord("DealtCritical", 1, false);
					executer.SetRecord("DealtCritical", 1, false);
				}

				// A critical heal triggers each MANZOKUSANG passive of the executer, casting its
				// buff on this target.
				if ((CmC.attackType == ATTACKTYPE.HEAL || CmC.attackType == ATTACKTYPE.HEALBUFF) && finalHeal > 0)
				{
					for (int i = 0; i < executer.passives.Count; i++)
					{
						if (executer.passives[i].passiveType == PASSIVETYPE.MANZOKUSANG)
						{
							executer.passives[i].buff.InstantBuff(this, executer, executer.passives[i].buffPowerRatio, barTrans, false, 1, false);
						}
					}
				}

				if (finalDamage > 0 && race == RACE.HUMAN)
				{
					UIManager.Instance.PopupHitSpeech(this, ChaBUI.barPosition, true);
				}
			}
		}

		// 방어력 반영
		if (!CmC.penetrate)
		{
			// Armor, remaining plus additional, is subtracted but never past zero: 136 damage
			// against 10 armor becomes 126 with blocked 10; 6 damage against 10 armor becomes 0
			// with blocked 6.
			blocked = armor + additionalArmor;
			if (finalDamage < blocked)
			{
				blocked = finalDamage;
			}
			if (finalDamage != 0)
			{
				finalDamage -= blocked;
			}
		}
		else
		{
			isPenetrated = true;
		}

		// Each Defense or DefenseImproved buff halves the damage after armor, so holding both
		// quarters it.
		for (int i = 0; i < buffs.Count; i++)
		{
			if (buffs[i].buffName.Equals("Defense") || buffs[i].buffName.Equals("DefenseImproved"))
			{
				finalDamage = Mathf.RoundToInt(finalDamage * 0.5f);
			}
		}

		if (finalDamage < 0)
		{
			finalDamage = 0;
		}

		// A target in coma gets no deals from the hit at all: no damage, heal, drain, MP or armor
		// change, no Avenger buff and no condition change.
		if (!CheckComa())
		{
			// Drain heals the executer by a share of the damage, raised by its heal received: 100
			// damage with drainHP 0.1 and drainHeal 0.05 gives 15, and healRecieved 0.2 makes it
			// 18.
			int drain = Mathf.RoundToInt(finalDamage * (CmC.drainHP + executer.adjust.drainHeal));
			if (hasElementDamage || finalDamage > 0)
			{
				SetDeal(PARAMETER.DAMAGE, finalDamage, executer, blocked, isCritical, isPenetrated);
				executer.SetActionEvent(ACTOR.Self, true, HAPPEN.Damage, CATEGORY.NONE);
				executer.SetDeal(PARAMETER.HP, drain + Mathf.RoundToInt(drain * executer.adjust.healRecieved), executer, 0, false, false);
				executer.SetDeal(PARAMETER.MP, Mathf.RoundToInt(finalDamage * CmC.drainMP), executer, 0, false, false);
				iTween.ShakePosition(gameObject, iTween.Hash("x", 0.15, "time", 0.1, "EaseType", iTween.EaseType.easeOutBounce));
			}

			if (finalHeal > 0)
			{
				drain = Mathf.RoundToInt(finalHeal * (CmC.drainHP + executer.adjust.drainHeal));
				SetDeal(PARAMETER.HP, finalHeal, executer, 0, isCritical, false);
				// Drain from a heal applies only when the command does not target friends, so
				// healing allies does not feed the healer.
				if (CmC.targetRange != TARGETRANGE.FRIENDLY)
				{
					executer.SetDeal(PARAMETER.HP, drain + Mathf.RoundToInt(drain * executer.adjust.healRecieved), executer, 0, false, false);
					executer.SetDeal(PARAMETER.MP, Mathf.RoundToInt(finalHeal * CmC.drainMP), executer, 0, false, false);
				}
				executer.SetActionEvent(ACTOR.Self, true, HAPPEN.Heal, CATEGORY.NONE);
				SetActionEvent(ACTOR.Self, false, HAPPEN.Heal, CATEGORY.NONE);
			}

			if (CmC.ratioMaxMP != 0f)
			{
				SetDeal(PARAMETER.MP, Mathf.RoundToInt(maxMP * CmC.ratioMaxMP), executer, 0, isCritical, false);
			}

			if (CmC.absoluteMP != 0)
			{
				SetDeal(PARAMETER.MP, CmC.absoluteMP, executer, 0, isCritical, false);
			}

			// This sums every MP deal queued on this target, including ones from earlier hits not
			// yet settled, and drains from its absolute value.
			if (GetTotalDeal(PARAMETER.MP) != 0 && CmC.targetRange != TARGETRANGE.FRIENDLY)
			{
				drain = Mathf.RoundToInt(Mathf.Abs(GetTotalDeal(PARAMETER.MP)) * (CmC.drainHP + executer.adjust.drainHeal));
				executer.SetDeal(PARAMETER.HP, drain + Mathf.RoundToInt(drain * executer.adjust.healRecieved), executer, 0, false, false);
				executer.SetDeal(PARAMETER.MP, Mathf.RoundToInt(Mathf.Abs(GetTotalDeal(PARAMETER.MP) * CmC.drainMP)), executer, 0, false, false);
			}

			if (CmC.item != null && GM.gameFlow == GameFlow.Battle)
			{
				float itemRatio = 0f;
				for (int i = 0; i < executer.passives.Count; i++)
				{
					if (executer.passives[i].passiveType == PASSIVETYPE.ITEMHANDLE)
					{
						itemRatio += executer.passives[i].damageMultiplier;
					}
				}
				if (itemRatio != 0f)
				{
					foreach (Deal deal in deals)
					{
						if (deal.param == PARAMETER.MP)
						{
							deal.amount += Mathf.RoundToInt(deal.amount * itemRatio);
						}
					}
				}
			}

			if (finalDamage != 0)
			{
				MakeAvengerBuff(finalDamage);
			}

			// An armor repair deal is queued on every hit to a target not in coma, even when
			// powArmorRepair is 0; SettleDamageHeal skips zero amounts in its records.
			SetDeal(PARAMETER.ARMOR, CmC.powArmorRepair, executer, 0, false, false);

			if (CmC.conditionAdjust != 0)
			{
				condition.AdjustCondition(CmC.conditionAdjust, this, false, true);
			}
		}

		// The flip is immediate, not queued: HP takes MP's value (at least 1) and MP takes the old
		// HP, clamped by its setter. At 40 HP and 0 MP the result is 1 HP and up to 40 MP.
		if (CmC.flipHPMP)
		{
			int tempHP = HP;
			HP = MP;
			if (HP <= 0)
			{
				HP = 1;
			}
			MP = tempHP;
			UIManager.Instance.PopupNumber(Localization.Get("HPMPFlipped", true), barTrans, TEXTCOLOR.ORANGE, 1, string.Empty, false);
		}

		if (CmC.getActionPoint > 0)
		{
			GetActionPoint(CmC.getActionPoint, true);
		}

		// MERGE commands set this target's HP to 0 at once, outside the deal queue.
		if (CmC.attackType == ATTACKTYPE.MERGE)
		{
			HP = 0;
		}

		// 버프·디버프 적용
		if (CmC.buffs.Count > 0)
		{
			// Each command buff rolls separately, with the total number of command buffs passed to
			// the chance check; a target in coma gets none, and failed rolls are recorded for the
			// Resisted popup.
			for (int i = 0; i < CmC.buffs.Count; i++)
			{
				if (CheckComa())
				{
					continue;
				}

				if (CmC.buffs[i].JudgeBuffChance(CmC.buffChance, this, executer, CmC.buffs.Count))
				{
					CmC.buffs[i].InstantBuff(this, executer, CmC.buffPowerRatio, barTrans, false, 1, false);
				}
				else
				{
					resistedBuffNames.Add(CmC.buffs[i].buffName);
				}
			}
		}

		if (CmC.element == ELEMENT.PHYSICAL)
		{
			for (int i = 0; i < executer.buffs.Count; i++)
			{
				BuffDebuff enchant = executer.buffs[i];
				// Enchant debuffs ride on physical hits, except when the same command's dispel
				// list contains their category.
				if (enchant.buffType == BUFFTYPE.ENCHANT && enchant.enchantDebuff != null && !CmC.dispels.Contains(enchant.enchantDebuff.category) && !CheckComa())
				{
					if (enchant.enchantDebuff.JudgeBuffChance(enchant.enchantDebuffChance, this, executer, 1))
					{
						enchant.enchantDebuff.InstantBuff(this, executer, enchant.enchantPowerRatio, barTrans, false, 1, false);
					}
					else
					{
						resistedBuffNames.Add(enchant.enchantDebuff.buffName);
					}
				}
			}
		}

		if (CmC.cooldownReduce > 0)
		{
			foreach (SkillParameter skill in skills)
			{
				// Cooldown reduction applies to this target's other skills, not to any skill with
				// the command's own name.
				if (skill.skillName != CmC.skill.skillName)
				{
					skill.cooldownLeft -= CmC.cooldownReduce;
				}
			}
		}

		// 피격 모션
		if (CmC.attackType == ATTACKTYPE.DAMAGE || CmC.attackType == ATTACKTYPE.DAMAGEDEBUFF || CmC.attackType == ATTACKTYPE.DEBUFF)
		{
			// The hit animation plays only for damaging or debuffing commands on a living target
			// without super armor and not in StunStart; it switches to Guard when no damage is
			// queued or a guard stance is held.
			if (HP > 0 && !ChaAni.CheckSuperArmor())
			{
				if (!ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("StunStart"))
				{
					ChaAni.animator.Play("Hit");
					ChaAni.animator.SetTrigger("Hit");
					if (GetTotalDeal(PARAMETER.DAMAGE) <= 0 || CheckGuardMotion())
					{
						ChaAni.animator.ResetTrigger("Hit");
						ChaAni.animator.SetTrigger("Guard");
					}
				}
			}
		}

		if (CmC.effect != null)
		{
			Vector3 effectScale = transform.localScale;
			// When executer and target share a tag, the effect's y scale is flipped.
			if (executer.CompareTag(tag))
			{
				effectScale.y = -effectScale.y;
			}
			GM.PopEffect(CmC.effect, ChaAni.hitPosition, effectScale, true);
		}

		// 카메라 흔들기
		if (!isCritical)
		{
			// Non-critical hits shake the cameras lightly (0.1, 0.05) and critical ones harder
			// (0.3, 0.1); outside battle the scene's Main Camera is shaken instead of the two
			// battle cameras.
			if (GM.gameFlow == GameFlow.Battle)
			{
				UIManager.Instance.ShakeCamera(0.1f, 0.05f, AC.mainCamera.gameObject);
				UIManager.Instance.ShakeCamera(0.1f, 0.05f, AC.focusCamera.gameObject);
			}
			else
			{
				UIManager.Instance.ShakeCamera(0.1f, 0.05f, GameObject.Find("Main Camera"));
			}
		}
		else if (GM.gameFlow == GameFlow.Battle)
		{
			UIManager.Instance.ShakeCamera(0.3f, 0.1f, AC.mainCamera.gameObject);
			UIManager.Instance.ShakeCamera(0.3f, 0.1f, AC.focusCamera.gameObject);
		}
		else
		{
			UIManager.Instance.ShakeCamera(0.3f, 0.1f, GameObject.Find("Main Camera"));
		}

		executer.lastHitCha = this;
	}

	/// <summary>
	/// A target in the Stun animation state never guards; otherwise any STANCE buff with one of
	/// three guard names makes it guard.
	/// </summary>
	public bool CheckGuardMotion()
	{
		if (ChaAni.animator.GetCurrentAnimatorStateInfo(0).IsName("Stun"))
		{
			return false;
		}

		for (int i = 0; i < buffs.Count; i++)
		{
			if (buffs[i].buffType == BUFFTYPE.STANCE)
			{
				if (buffs[i].buffName.Equals("GuardStance") || buffs[i].buffName.Equals("Defense") || buffs[i].buffName.Equals("DefenseImproved"))
				{
					return true;
				}
			}
		}
		return false;
	}

	public void GetActionPoint(int point, bool showNumber = true)
	{
		// Any call marks a living character as ready to act again, and a total of 0 marks it done,
		// even when dead: adding 1 to 0 gives PLAYYET, adding -1 to 1 gives PLAYDONE.
		actionPoint += point;
		if (cha_State != CHA_STATE.DEAD)
		{
			cha_State = CHA_STATE.PLAYYET;
		}
		if (actionPoint == 0)
		{
			cha_State = CHA_STATE.PLAYDONE;
		}

		if (showNumber && point > 0)
		{
			UIManager.Instance.PopupNumber(point + " " + Localization.Get("GetActionPoint", true), ChaBUI.barPosition.transform, TEXTCOLOR.GREEN, 3, string.Empty, false);
		}
	}

	// 저항이 -25% 이하인 속성으로 대미지를 받으면 약점으로 표시
	public void SetWeakPointKey(ELEMENT element, int deal, CharacterStats maker)
	{
		// Elements that dealt no damage after resistances are ignored, and the default branch
		// rejects any element not listed, such as NONE.
		if (deal <= 0)
		{
			return;
		}

		switch (element)
		{
			case ELEMENT.PHYSICAL:
				if (resist.physical > -0.25f)
				{
					return;
				}
				break;
			case ELEMENT.FIRE:
				if (resist.fire > -0.25f)
				{
					return;
				}
				break;
			case ELEMENT.ICE:
				if (resist.ice > -0.25f)
				{
					return;
				}
				break;
			case ELEMENT.LIGHTNING:
				if (resist.lightning > -0.25f)
				{
					return;
				}
				break;
			case ELEMENT.LIGHT:
				if (resist.light > -0.25f)
				{
					return;
				}
				break;
			case ELEMENT.DARK:
				if (resist.dark > -0.25f)
				{
					return;
				}
				break;
			case ELEMENT.RADIATION:
				if (resist.radiation > -0.25f)
				{
					return;
				}
				break;
			default:
				return;
		}

		// The enum name doubles as the localization key shown in the weak point popup.
		weakPointKey = element.ToString();
		weakMaker = maker;
	}

	// 공격자의 패시브로 추가되는 대미지 배율과 치명타 보너스
	public float ApplyPassiveWhenCalHit(List<PassiveData> attackerPassives)
	{
		float bonus = 0f;
		// Human targets get no passive bonuses. A matching passive adds its damage multiplier and
		// critical bonus; a non-matching one with a penaltyPassive adds the penalty's values
		// instead, which also happens for passive types not listed here. The critical part goes
		// into the criticalBonus field rather than the return value.
		if (race != RACE.HUMAN)
		{
			for (int i = 0; i < attackerPassives.Count; i++)
			{
				bool matched = false;
				switch (attackerPassives[i].passiveType)
				{
					case PASSIVETYPE.EXECUTION:
						matched = attackerPassives[i].JudgeParameterRatio(this);
						break;
					case PASSIVETYPE.OPPORTUNISM:
						for (int j = 0; j < buffs.Count; j++)
						{
							if (buffs[j].category == attackerPassives[i].targetCategory)
							{
								matched = true;
								break;
							}
						}
						break;
					case PASSIVETYPE.HUNTER:
						matched = attackerPassives[i].race == race;
						break;
					case PASSIVETYPE.SNIPER:
						matched = attackerPassives[i].targetPosition == cha_Position;
						break;
					case PASSIVETYPE.SIZEMATTER:
						matched = attackerPassives[i].size == size;
						break;
				}

				if (matched)
				{
					bonus += attackerPassives[i].damageMultiplier;
					criticalBonus += attackerPassives[i].criticalBonus;
				}
				else if (attackerPassives[i].penaltyPassive != null)
				{
					bonus += attackerPassives[i].penaltyPassive.damageMultiplier;
					criticalBonus += attackerPassives[i].penaltyPassive.criticalBonus;
				}
			}
		}
		return bonus;
	}

	public int DispelBuff(List<CATEGORY> categories, Transform trans)
	{
		int count = 0;

		// 코마 해제 (부활)
		for (int i = buffs.Count - 1; i >= 0; i--)
		{
			// Coma is handled first and differently: its GameObject is destroyed and removed from
			// the list directly, the character loses its action points for this turn, plays
			// Recover, and comes back with at least 1 HP.
			if (buffs[i].category == CATEGORY.COMA && categories.Contains(buffs[i].category) && buffs[i].dispelable)
			{
				Destroy(buffs[i].gameObject);
				buffs.Remove(buffs[i]);
				actionPoint = 0;
				cha_State = CHA_STATE.PLAYDONE;
				ChaAni.animator.SetTrigger("Recover");
				if (HP == 0)
				{
					HP = 1;
				}
				count++;
				SetActionEvent(ACTOR.Self, false, HAPPEN.Revive, CATEGORY.NONE);
			}
		}

		// The second pass dispels the rest; a coma removed above is already gone from the list, so
		// it is counted once.
		for (int i = buffs.Count - 1; i >= 0; i--)
		{
			if (categories.Contains(buffs[i].category) && buffs[i].dispelable)
			{
				buffs[i].Dispel(this, this);
				count++;
			}
		}
		return count;
	}

	public bool JudgeHit(CommandControl CmC)
	{
		// Order matters: secured beats everything, non-damage commands then always hit with toHit
		// shown as 1, and a target at 0 HP cannot be missed.
		if (secured)
		{
			return false;
		}

		if (CmC.attackType != ATTACKTYPE.DAMAGE && CmC.attackType != ATTACKTYPE.DAMAGEDEBUFF)
		{
			ChaBUI.toHit = 1f;
			return true;
		}

		if (HP <= 0)
		{
			return true;
		}

		// 후열 보정
		float positionPenalty = 0f;
		// Backline non-human targets that are not LARGE are harder to hit: 0.3 against melee, 0.15
		// against ranged or all-range commands; an attacker with the same tag gets no penalty.
		if (cha_Position == CHA_POSITION.BACKLINE && size != SIZE.LARGE && race != RACE.HUMAN)
		{
			if (CmC.targetRange == TARGETRANGE.MELEE)
			{
				positionPenalty = 0.3f;
			}
			if (CmC.targetRange == TARGETRANGE.RANGED || CmC.targetRange == TARGETRANGE.ALL)
			{
				positionPenalty = 0.15f;
			}
		}
		else
		{
			positionPenalty = 0f;
		}

		if (CompareTag(CmC.commandExecuter.tag))
		{
			positionPenalty = 0f;
		}

		// Accuracy uses the same match-or-penalty rule as ApplyPassiveWhenCalHit, matching only
		// HUNTER, SNIPER and SIZEMATTER; for other types only a penaltyPassive can contribute.
		accuracyBonus = CmC.toHit;
		List<PassiveData> executerPassives = CmC.commandExecuter.passives;
		for (int i = 0; i < executerPassives.Count; i++)
		{
			bool matched = false;
			switch (executerPassives[i].passiveType)
			{
				case PASSIVETYPE.HUNTER:
					matched = executerPassives[i].race == race;
					break;
				case PASSIVETYPE.SNIPER:
					matched = executerPassives[i].targetPosition == cha_Position;
					break;
				case PASSIVETYPE.SIZEMATTER:
					matched = executerPassives[i].size == size;
					break;
			}

			if (matched)
			{
				accuracyBonus += executerPassives[i].accuracyBonus;
			}
			else if (executerPassives[i].penaltyPassive != null)
			{
				accuracyBonus += executerPassives[i].penaltyPassive.accuracyBonus;
			}
		}

		float evasion = status.evasion;
		evasion += (level - CmC.commandExecuter.level) * 0.1f;
		float roll = UnityEngine.Random.Range(0f, 1f);
		// The chance is also stored for the UI: toHit 0.95, evasion 0.1, a target 2 levels higher
		// (+0.2) in the backline against melee (0.3) gives 0.35.
		ChaBUI.toHit = accuracyBonus - evasion - positionPenalty;

		if (ChaBUI.toHit >= roll)
		{
			return true;
		}
		return false;
	}

	public bool CheckComa()
	{
		// Used throughout as the coma test: any held buff of the COMA category counts.
		if (buffs.Find(x => x.category == CATEGORY.COMA) == null)
		{
			return false;
		}
		return true;
	}

	public void AdjustFinalDamage(float ratio)
	{
		// Each value is scaled and rounded on its own; Mathf.RoundToInt rounds halves to even, so
		// 5 at 0.5 gives 2.
		finalPhysical = Mathf.RoundToInt(finalPhysical * ratio);
		finalFire = Mathf.RoundToInt(finalFire * ratio);
		finalIce = Mathf.RoundToInt(finalIce * ratio);
		finalLightning = Mathf.RoundToInt(finalLightning * ratio);
		finalLight = Mathf.RoundToInt(finalLight * ratio);
		finalDark = Mathf.RoundToInt(finalDark * ratio);
		finalRadiation = Mathf.RoundToInt(finalRadiation * ratio);
		finalNone = Mathf.RoundToInt(finalNone * ratio);
		finalHeal = Mathf.RoundToInt(finalHeal * ratio);
	}

	// 받은 대미지에 비례하는 복수 버프
	public void MakeAvengerBuff(int damage)
	{
		// AVENGER passives that pass chance, condition, HP ratio and frequency checks cast their
		// buff on this character and add damage × buffPowerRatio to it: 80 damage at 0.25 adds 20.
		// A bonus under 1 casts nothing.
		for (int i = 0; i < passives.Count; i++)
		{
			if (passives[i].passiveType == PASSIVETYPE.AVENGER && passives[i].JudgeChance() && passives[i].JudgeFellIntoCondition(this) && passives[i].JudgeParameterRatio(this) && passives[i].JudgeFrequency(this))
			{
				int bonusDamage = Mathf.RoundToInt(damage * passives[i].buffPowerRatio);
				if (bonusDamage >= 1)
				{
					BuffDebuff buff = passives[i].buff.InstantBuff(this, this, passives[i].buffPowerRatio, ChaBUI.barPosition.transform, false, 1, false);
					if (buff != null)
					{
						buff.status.damage += bonusDamage;
						AddPassiveToTurnBattleContainer(passives[i]);
					}
				}
			}
		}
	}

	// 턴마다 패시브와 버프·디버프의 효과를 처리
	public void CalculateBuffDebuff(bool isBattleEnd = false, bool isVictory = true)
	{
		// Runs each turn and once with isBattleEnd. Order matters: passive effects, then duration
		// ticks and periodic effects, then detonation of expired buffs, then freeze and confusion
		// flags, which still see expired buffs, then removal of expired buffs.
		List<CharacterStats> targets = new List<CharacterStats>();

		if (GM.gameFlow == GameFlow.Battle)
		{
			for (int i = passives.Count - 1; i >= 0; i--)
			{
				targets = MakeBuffTargetList(passives[i].passiveRange, this);
				for (int j = 0; j < targets.Count; j++)
				{
					switch (passives[i].passiveType)
					{
						// REGEN heals on ordinary ticks and VICTORY only on a won battle's end;
						// both skip targets in coma and give the HP heal the target's heal
						// received bonus.
						case PASSIVETYPE.REGEN:
							if (!targets[j].CheckComa() && !isBattleEnd)
							{
								targets[j].SetDeal(PARAMETER.HP, passives[i].HPheal + Mathf.RoundToInt(passives[i].HPheal * targets[j].adjust.healRecieved), this, 0, false, false);
								targets[j].SetDeal(PARAMETER.MP, passives[i].MPheal, this, 0, false, false);
								if (passives[i].turnEffect != null)
								{
									GM.PopEffect(passives[i].turnEffect, targets[j].ChaAni.hitPosition, targets[j].transform.localScale, true);
								}
							}
							break;
						case PASSIVETYPE.VICTORY:
							if (!targets[j].CheckComa() && isBattleEnd && isVictory)
							{
								targets[j].SetDeal(PARAMETER.HP, passives[i].HPheal + Mathf.RoundToInt(passives[i].HPheal * targets[j].adjust.healRecieved), this, 0, false, false);
								targets[j].SetDeal(PARAMETER.MP, passives[i].MPheal, this, 0, false, false);
								if (passives[i].turnEffect != null)
								{
									GM.PopEffect(passives[i].turnEffect, targets[j].ChaAni.hitPosition, targets[j].transform.localScale, true);
								}
							}
							break;
						// APPENDAGE: the target freezes when any battle character whose data is
						// the passive's parent is frozen.
						case PASSIVETYPE.APPENDAGE:
							if (cha_State != CHA_STATE.DEAD)
							{
								for (int k = 0; k < BM.chaList.Count; k++)
								{
									if (BM.chaList[k].statsDB == passives[i].parentCha && BM.chaList[k].CheckFREEZE())
									{
										targets[j].freezed = true;
									}
								}
							}
							break;
					}
				}
			}
		}

		if (!isBattleEnd)
		{
			for (int i = 0; i < buffs.Count; i++)
			{
				// STARTOFACTION buffs tick here in every mode; in the dungeon ENDOFTURN and
				// AFTERACTION buffs also tick here, and BATTLE-duration buffs skip the rest of the
				// loop, so their periodic effects do not run there.
				if (buffs[i].durationReduceType == DURATIONTYPE.STARTOFACTION)
				{
					buffs[i].duration -= 1;
				}

				if (GM.gameFlow == GameFlow.Dungeon)
				{
					if (buffs[i].durationReduceType == DURATIONTYPE.ENDOFTURN || buffs[i].durationReduceType == DURATIONTYPE.AFTERACTION)
					{
						buffs[i].duration -= 1;
					}
					if (buffs[i].durationReduceType == DURATIONTYPE.BATTLE)
					{
						continue;
					}
				}

				targets = MakeBuffTargetList(buffs[i].buffRange, this);
				for (int j = 0; j < targets.Count; j++)
				{
					if (buffs[i].turnEffect != null)
					{
						GM.PopEffect(buffs[i].turnEffect, targets[j].ChaAni.hitPosition, targets[j].transform.localScale, true);
					}

					// orderBuff is cast again on each target on every tick.
					if (buffs[i].orderBuff != null)
					{
						buffs[i].orderBuff.InstantBuff(targets[j], targets[j], 0f, targets[j].ChaBUI.barPosition, false, 1, false);
					}

					// 지속 회복
					if (buffs[i].buffType == BUFFTYPE.HOT)
					{
						// HOT heals get the target's heal received bonus; MP and armor restores do
						// not.
						switch (buffs[i].parameter)
						{
							case PARAMETER.HP:
								targets[j].SetDeal(PARAMETER.HP, buffs[i].power + Mathf.RoundToInt(buffs[i].power * targets[j].adjust.healRecieved), buffs[i].maker, 0, false, false);
								break;
							case PARAMETER.MP:
								targets[j].SetDeal(PARAMETER.MP, buffs[i].power, buffs[i].maker, 0, false, false);
								break;
							case PARAMETER.ARMOR:
								targets[j].SetDeal(PARAMETER.ARMOR, buffs[i].power, buffs[i].maker, 0, false, false);
								break;
						}
					}

					switch (buffs[i].debuffType)
					{
						case DEBUFFTYPE.DOT:
							switch (buffs[i].parameter)
							{
								case PARAMETER.HP:
									// DOT damage is computed by the buff, then its blocked and
									// wasPenetrated values are reset, so the tick shows neither
									// Blocked nor Penetrated.
									Deal dot = buffs[i].CalculateDamage(targets[j]);
									dot.wasPenetrated = false;
									dot.blocked = 0;
									targets[j].SetDeal(dot);
									break;
								case PARAMETER.MP:
									targets[j].SetDeal(PARAMETER.MP, -buffs[i].power, buffs[i].maker, 0, false, false);
									break;
								case PARAMETER.ARMOR:
									targets[j].SetDeal(PARAMETER.ARMOR, -buffs[i].power, buffs[i].maker, 0, false, false);
									break;
							}
							break;
						case DEBUFFTYPE.DETONATOR:
							// DETONATOR buffs only show a countdown here; their effect comes from
							// Detonate when they expire below. Poison on a non-human shows the
							// coma countdown text.
							if (buffs[i].category == CATEGORY.COMA && buffs[i].duration > 0 && buffs[i].durationReduceType != DURATIONTYPE.PERMANENT)
							{
								UIManager.Instance.PopupNumber(Localization.Get("Duration_" + buffs[i].category.ToString(), true) + " " + buffs[i].duration + " " + Localization.Get("Turn", true), targets[j].ChaBUI.barPosition.transform, TEXTCOLOR.RED, 1, string.Empty, false);
							}
							if (buffs[i].category == CATEGORY.POISON && buffs[i].duration > 0)
							{
								if (race == RACE.HUMAN)
								{
									UIManager.Instance.PopupNumber(Localization.Get("Duration_" + buffs[i].category.ToString(), true) + " " + buffs[i].duration + " " + Localization.Get("Turn", true), targets[j].ChaBUI.barPosition.transform, TEXTCOLOR.RED, 3, string.Empty, false);
								}
								else
								{
									UIManager.Instance.PopupNumber(Localization.Get("Duration_COMA", true) + " " + buffs[i].duration + " " + Localization.Get("Turn", true), targets[j].ChaBUI.barPosition.transform, TEXTCOLOR.RED, 3, string.Empty, false);
								}
							}
							break;
						default:
							if (buffs[i].buffName == "Fear" && !targets[j].freezed)
							{
								// Range(0, 100) yields 0 to 99, and above 50 means 51 to 99, a 49%
								// chance per tick for Fear to freeze.
								int roll = UnityEngine.Random.Range(0, 100);
								if (roll > 50)
								{
									targets[j].freezed = true;
									UIManager.Instance.PopupFearSpeech(this, ChaBUI.barPosition);
								}
							}
							break;
					}

					if (GM.gameFlow == GameFlow.Battle)
					{
						targets[j].ChaBUI.HPbar.buffGrid.enabled = false;
						targets[j].ChaBUI.HPbar.buffGrid.enabled = true;
					}
				}
			}
		}

		// 지속시간이 끝난 버프 폭발
		for (int i = buffs.Count - 1; i >= 0; i--)
		{
			// Expired buffs detonate unless they tick after actions; an afterComa buff also marks
			// the character for coma after battle.
			if (buffs[i].duration <= 0 && buffs[i].durationReduceType != DURATIONTYPE.AFTERACTION)
			{
				buffs[i].Detonate(this, isBattleEnd);
				if (buffs[i].afterComa)
				{
					triggerComa = true;
				}
			}
		}

		// 행동 불가 판정
		for (int i = 0; i < buffs.Count; i++)
		{
			targets = MakeBuffTargetList(buffs[i].buffRange, this);
			for (int j = 0; j < targets.Count; j++)
			{
				// A channeling buff with duration left freezes its owner, not the entries of the
				// target list.
				if (buffs[i].buffType == BUFFTYPE.CHANNELING)
				{
					if (buffs[i].duration >= 1)
					{
						freezed = true;
					}
				}

				switch (buffs[i].debuffType)
				{
					case DEBUFFTYPE.FREEZE:
						targets[j].freezed = true;
						break;
					case DEBUFFTYPE.CONFUSE:
						targets[j].confused = true;
						break;
				}
			}
		}

		for (int i = buffs.Count - 1; i >= 0; i--)
		{
			if (buffs[i].duration <= 0)
			{
				// AFTERACTION buffs are removed here only in the dungeon; in battle this method
				// keeps them.
				if (buffs[i].durationReduceType != DURATIONTYPE.AFTERACTION || GM.gameFlow == GameFlow.Dungeon)
				{
					buffs[i].DestroyBuff();
				}
			}
		}

		if (GM.gameFlow == GameFlow.Battle)
		{
			ChaBUI.HPbar.buffGrid.enabled = false;
			ChaBUI.HPbar.buffGrid.enabled = true;
		}
	}

	public List<CharacterStats> MakeBuffTargetList(TARGETRANGE range, CharacterStats cha)
	{
		List<CharacterStats> result = new List<CharacterStats>();
		List<CharacterStats> enemies = new List<CharacterStats>();
		List<CharacterStats> players = new List<CharacterStats>();
		List<CharacterStats> all = new List<CharacterStats>();

		// In battle the lists are the BattleManager's own lists, found by object name; outside
		// battle only entry heroes are listed, so enemy-side ranges return nothing.
		if (GM.gameFlow == GameFlow.Battle)
		{
			BattleManager battleManager = GameObject.Find("BattleManager").GetComponent<BattleManager>();
			enemies = battleManager.enemyList;
			players = battleManager.playerList;
			all = battleManager.chaList;
		}
		else
		{
			for (int i = 0; i < GM.entryHero.Count; i++)
			{
				players.Add(GM.entryHero[i].stats);
				all.Add(GM.entryHero[i].stats);
			}
		}

		switch (range)
		{
			// MELEE means only the given character. RANGED picks the opposite side and FRIENDLY
			// the same side, with humans on the player side; dead characters are left out, players
			// in coma are left out but enemies in coma are not. Any other range gives an empty
			// list.
			case TARGETRANGE.MELEE:
				result.Add(cha);
				break;
			case TARGETRANGE.RANGED:
				if (cha.race == RACE.HUMAN)
				{
					for (int i = 0; i < enemies.Count; i++)
					{
						if (enemies[i].cha_State != CHA_STATE.DEAD)
						{
							result.Add(enemies[i]);
						}
					}
				}
				else
				{
					for (int i = 0; i < players.Count; i++)
					{
						if (players[i].cha_State != CHA_STATE.DEAD && !players[i].CheckComa())
						{
							result.Add(players[i]);
						}
					}
				}
				break;
			case TARGETRANGE.FRIENDLY:
				if (cha.race == RACE.HUMAN)
				{
					for (int i = 0; i < players.Count; i++)
					{
						if (players[i].cha_State != CHA_STATE.DEAD && !players[i].CheckComa())
						{
							result.Add(players[i]);
						}
					}
				}
				else
				{
					for (int i = 0; i < enemies.Count; i++)
					{
						if (enemies[i].cha_State != CHA_STATE.DEAD)
						{
							result.Add(enemies[i]);
						}
					}
				}
				break;
			case TARGETRANGE.ALL:
				for (int i = 0; i < all.Count; i++)
				{
					if (all[i].cha_State != CHA_STATE.DEAD && !all[i].CheckComa())
					{
						result.Add(all[i]);
					}
				}
				break;
		}
		return result;
	}

	public void PlayFleeAni(bool isFlee = true)
	{
		if (isFlee)
		{
			UIManager.Instance.PopupBattleSpeech(this, ChaBUI.barPosition, "Flee", TEXTCOLOR.RED, 1, 1.5f);
		}
		else
		{
			UIManager.Instance.PopupSpeechBubble(true, EXTEND.POPUP, TEXTCOLOR.WHITE, "Tila_Speech_WithoutAria_Dungeon", ChaBUI.barPosition, 0f, 0.3f, 1f, 1.5f);
		}

		UIManager.Instance.PopupNumber(Localization.Get("Flee", true), ChaBUI.barPosition.transform, TEXTCOLOR.RED, 1, string.Empty, false);
		ChaAni.animator.SetTrigger("Flee");
		// Fleeing removes every buff and debuff the character holds.
		DeleteBuffDebuff();
	}

	public void FleeHeroWhenDungeon()
	{
		// Only in the dungeon does fleeing take the hero out of the party, through the hero
		// component on the slot object.
		if (GM.gameFlow == GameFlow.Dungeon)
		{
			HeroControl hero = heroSlotStats.GetComponent<HeroControl>();
			hero.ResetPreviewCharacterParent();
			GM.RemoveHeroFromEntry(hero);
		}
	}

	public void DeleteBuffDebuff()
	{
		// Walks backwards so the loop stays valid if DestroyBuff takes the buff out of the list.
		for (int i = buffs.Count - 1; i >= 0; i--)
		{
			buffs[i].DestroyBuff();
		}
	}

	public bool CheckFellIntoConditionBuff(CATEGORY category, BuffDebuff buff, HAPPEN happen)
	{
		// Returns false when a buff with the given name is already held, whatever the happen type.
		// Buff looks for any beneficial buff; Harmful looks for any non-buff category when
		// category is NONE, or that exact category otherwise.
		if (buff != null)
		{
			for (int i = 0; i < buffs.Count; i++)
			{
				if (buff.buffName == buffs[i].buffName)
				{
					return false;
				}
			}
		}

		if (happen == HAPPEN.Buff)
		{
			for (int i = 0; i < buffs.Count; i++)
			{
				if (buffs[i].category == CATEGORY.BUFF)
				{
					return true;
				}
			}
		}

		if (happen == HAPPEN.Harmful)
		{
			for (int i = 0; i < buffs.Count; i++)
			{
				if (category == CATEGORY.NONE)
				{
					if (buffs[i].category != CATEGORY.BUFF)
					{
						return true;
					}
				}
				else if (buffs[i].category == category)
				{
					return true;
				}
			}
		}
		return false;
	}

	// 조건부 패시브 발동과 조건부 버프 해제
	public void CheckFellInto()
	{
		for (int i = 0; i < passives.Count; i++)
		{
			PassiveData passive = passives[i];

			// FELLINTO passives fire at most once until ApplyCharacterDB clears activatedPassives,
			// and only while alive. Their HP and MP gains go straight into HP and MP with popups,
			// not into the deal queue.
			if (passive.passiveType == PASSIVETYPE.FELLINTO && HP > 0 && cha_State != CHA_STATE.DEAD && !activatedPassives.Contains(passive) && passive.JudgeParameterRatio(this) && passive.JudgeFellIntoCondition(this) && passive.JudgeChance() && passive.JudgeFrequency(this))
			{
				List<CharacterStats> targets = MakeBuffTargetList(passive.passiveRange, this);
				activatedPassives.Add(passive);
				AddPassiveToTurnBattleContainer(passive);

				for (int j = 0; j < targets.Count; j++)
				{
					CharacterStats target = targets[j];

					if (passive.buff != null)
					{
						passive.buff.InstantBuff(target, this, passive.buffPowerRatio, ChaBUI.barPosition.transform, false, 1, false);
					}

					if (passive.effect != null)
					{
						GM.PopEffect(passive.effect, target.ChaAni.hitPosition, target.transform.localScale, true);
					}

					if (passive.HPheal > 0)
					{
						int heal = passive.HPheal + Mathf.RoundToInt(passive.HPheal * target.adjust.healRecieved);
						target.HP += heal;
						target.SetActionEvent(ACTOR.Self, false, HAPPEN.Heal, CATEGORY.NONE);
						UIManager.Instance.PopupNumber(heal.ToString(), target.ChaBUI.barPosition.transform, TEXTCOLOR.GREEN, 1, string.Empty, false);
					}

					if (passive.MPheal > 0)
					{
						target.MP += passive.MPheal;
						UIManager.Instance.PopupNumber(passive.MPheal.ToString(), target.ChaBUI.barPosition.transform, TEXTCOLOR.CYAN, 1, string.Empty, false);
					}

					if (passive.actionPointBonus != 0)
					{
						target.GetActionPoint(passive.actionPointBonus, true);
					}

					if (passive.cooldownReduce > 0)
					{
						for (int k = 0; k < target.skills.Count; k++)
						{
							if (target.skills[k].cooldownLeft > 0)
							{
								// Only skills still cooling down are reduced.
								target.skills[k].cooldownLeft -= passive.cooldownReduce;
							}
						}
					}

					if (passive.addBuffDuration > 0)
					{
						bool added = false;
						for (int k = 0; k < target.buffs.Count; k++)
						{
							if (target.buffs[k].category == CATEGORY.BUFF && !target.buffs[k].isDurationFixed)
							{
								target.buffs[k].duration += passive.addBuffDuration;
								added = true;
							}
						}
						if (added)
						{
							UIManager.Instance.PopupNumber(Localization.Get("BuffDurationHasAdded", true), target.ChaBUI.barPosition.transform, TEXTCOLOR.GREEN, 3, string.Empty, false);
						}
					}

					if (passive.addDebuffDuration != 0)
					{
						bool changed = false;
						for (int k = 0; k < target.buffs.Count; k++)
						{
							if (target.buffs[k].category != CATEGORY.BUFF && !target.buffs[k].isDurationFixed)
							{
								target.buffs[k].duration += passive.addDebuffDuration;
								changed = true;
							}
						}
						if (changed)
						{
							if (passive.addDebuffDuration > 0)
							{
								UIManager.Instance.PopupNumber(Localization.Get("DebuffDurationHasAdded", true), target.ChaBUI.barPosition.transform, TEXTCOLOR.RED, 3, string.Empty, false);
							}
							else
							{
								UIManager.Instance.PopupNumber(Localization.Get("DebuffDurationHasReduced", true), target.ChaBUI.barPosition.transform, TEXTCOLOR.GREEN, 3, string.Empty, false);
							}
						}
					}

					if (passive.isDogmatic)
					{
						target.isDogmatic = true;
						target.confused = true;
					}
				}
			}

			// 처치 시 부활
			if (passive.passiveType == PASSIVETYPE.RESURRECTION && passive.JudgeFrequency(this) && passive.JudgeChance() && CheckActionEvent(ACTOR.Self, false, HAPPEN.Kill, CATEGORY.NONE))
			{
				// After this character has a Kill event, each coma buff is removed directly and
				// the character returns at full HP, done for this turn.
				for (int j = buffs.Count - 1; j >= 0; j--)
				{
					if (buffs[j].category == CATEGORY.COMA)
					{
						GM.PopEffect(passive.effect, ChaAni.hitPosition, transform.localScale, true);
						Destroy(buffs[j].gameObject);
						buffs.Remove(buffs[j]);
						actionPoint = 0;
						cha_State = CHA_STATE.PLAYDONE;
						ChaAni.animator.SetTrigger("Recover");
						HP = maxHP;
						AddPassiveToTurnBattleContainer(passive);
						SetActionEvent(ACTOR.Self, false, HAPPEN.Revive, CATEGORY.NONE);
						UIManager.Instance.PopupNumber(Localization.Get(passive.name, true), ChaBUI.barPosition.transform, TEXTCOLOR.GREEN, 1, string.Empty, false);
					}
				}
			}
		}

		// A destroy condition met by a logged event dispels the buff, except received-damage
		// conditions, which SettleDamageHeal handles when damage is actually taken.
		for (int i = buffs.Count - 1; i >= 0; i--)
		{
			if (buffs[i].destroyConditions == null)
			{
				continue;
			}

			for (int j = 0; j < buffs[i].destroyConditions.Count; j++)
			{
				var destroyCondition = buffs[i].destroyConditions[j];
				if (CheckActionEvent(destroyCondition.actor, destroyCondition.isGive, destroyCondition.happen, destroyCondition.category))
				{
					if (destroyCondition.happen != HAPPEN.Damage || destroyCondition.isGive)
					{
						buffs[i].Dispel(this, this);
						break;
					}
				}
			}
		}
	}

	// 자신의 이벤트를 기록하고, 다른 캐릭터에게는 아군·적군 이벤트로 기록
	public void SetActionEvent(ACTOR actor, bool isGive, HAPPEN happen, CATEGORY category = CATEGORY.NONE)
	{
		// In battle every other non-summon character gets the same event, marked Friend when it
		// shares this tag and Enemy otherwise, so summons only log events of their own; outside
		// battle only this log is written.
		actionEvents.Add(new ACTIONEVENT(actor, isGive, happen, category));

		if (GM.gameFlow == GameFlow.Battle)
		{
			for (int i = 0; i < BM.chaList.Count; i++)
			{
				if (BM.chaList[i] != this && BM.chaList[i].race != RACE.SUMMON)
				{
					if (BM.chaList[i].CompareTag(tag))
					{
						BM.chaList[i].actionEvents.Add(new ACTIONEVENT(ACTOR.Friend, isGive, happen, category));
					}
					else
					{
						BM.chaList[i].actionEvents.Add(new ACTIONEVENT(ACTOR.Enemy, isGive, happen, category));
					}
				}
			}
		}
	}

	public bool CheckActionEvent(ACTOR actor, bool isGive, HAPPEN happen, CATEGORY category = CATEGORY.NONE)
	{
		for (int i = 0; i < actionEvents.Count; i++)
		{
			if (actionEvents[i].actor == actor && actionEvents[i].isGive == isGive && actionEvents[i].happen == happen)
			{
				// CATEGORY.NONE acts as a wildcard, matching any category.
				if (category == CATEGORY.NONE)
				{
					return true;
				}
				if (category == actionEvents[i].category)
				{
					return true;
				}
			}
		}
		return false;
	}

	public BuffDebuff CheckBuff(string buffName)
	{
		for (int i = 0; i < buffs.Count; i++)
		{
			if (buffName == buffs[i].buffName)
			{
				return buffs[i];
			}
		}
		return null;
	}

	public bool CheckBuffCategory(List<CATEGORY> categories)
	{
		for (int i = 0; i < buffs.Count; i++)
		{
			if (categories.Contains(buffs[i].category))
			{
				return true;
			}
		}
		return false;
	}

	public bool CheckFreeze()
	{
		for (int i = 0; i < buffs.Count; i++)
		{
			if (buffs[i].debuffType == DEBUFFTYPE.FREEZE)
			{
				return true;
			}
		}
		return false;
	}

	public bool CheckStigma()
	{
		for (int i = 0; i < buffs.Count; i++)
		{
			if (buffs[i].debuffType == DEBUFFTYPE.STIGMA)
			{
				return true;
			}
		}
		return false;
	}

	// 같은 종류의 장신구는 중복 장착 불가
	public bool CheckCanEquipAccessory(ItemData data, bool showError)
	{
		for (int i = 0; i < equippedItem.Length; i++)
		{
			// Two accessories of the same non-NONE type block each other; each slot element is
			// read through its data, which is null for an empty slot.
			if (equippedItem[i].data != null && equippedItem[i].data.accessoryType != ACCESSORYTYPE.NONE && data.accessoryType == equippedItem[i].data.accessoryType)
			{
				if (showError)
				{
					UIManager.Instance.ShowErrorMessage("CantEquipSameTypeAccessory");
				}
				return false;
			}
		}
		return true;
	}

	public void MakeMaxStatus()
	{
		// Setting the snapshots to the new maxima makes any further maxHP or maxMP change in the
		// same frame scale from full.
		HP = maxHP;
		beforeHP = maxHP;
		beforeMaxHP = maxHP;
		MP = maxMP;
		beforeMP = maxMP;
		beforeMaxMP = maxMP;
		armorDamage = 0;
	}

	public bool JudgeUsable(ItemData data)
	{
		// Job-exclusive items fail for other jobs. Weapons, offhands and clothes have to be listed
		// in the character data's allowed types; every other item type is usable.
		if (data.exclusiveJob != JOB.NONE && data.exclusiveJob != job)
		{
			return false;
		}

		switch (data.itemType)
		{
			case ITEMTYPE.WEAPON:
				if (statsDB.eq_weapon.Contains(data.weaponType))
				{
					return true;
				}
				break;
			case ITEMTYPE.OFFHAND:
				if (statsDB.eq_offhand.Contains(data.offhandType))
				{
					return true;
				}
				break;
			case ITEMTYPE.CLOTHES:
				if (statsDB.eq_clothes.Contains(data.clothesType))
				{
					return true;
				}
				break;
			default:
				return true;
		}
		return false;
	}

	public int FindProperEquipSlot(ItemData data)
	{
		int slot = -1;
		// Searches from the last slot down, skipping slots the data marks NONE. A slot holding an
		// accessory of the same type is returned at once so it gets replaced. Otherwise the lowest
		// empty slot of the item's type wins, since later iterations overwrite; with none empty,
		// the highest occupied slot of that type is used. Returns -1 when no slot fits.
		for (int i = equippedItem.Length - 1; i >= 0; i--)
		{
			if (statsDB.eq_slotTypes[i] == ITEMTYPE.NONE)
			{
				continue;
			}

			if (equippedItem[i].data != null && equippedItem[i].data.itemType == ITEMTYPE.ACCESSORY && equippedItem[i].data.accessoryType == data.accessoryType)
			{
				return i;
			}

			if (equippedItem[i].data == null && statsDB.eq_slotTypes[i] == data.itemType)
			{
				slot = i;
			}

			// Example: accessory slots 3 and 4, slot 4 holding a different type and slot 3 empty:
			// index 4 sets slot to 4, then index 3 overwrites it with 3.
			if (equippedItem[i].data != null && statsDB.eq_slotTypes[i] == data.itemType && slot == -1)
			{
				slot = i;
			}
		}
		return slot;
	}

	// 미리보기용 캐릭터 생성
	public GameObject CreatePreviewCharacter(Transform parent, float scale, int zPos)
	{
		GameObject preview = null;
		// A name match in GM.ariaTilaPrefab supplies the prefab, the last match winning; otherwise
		// the character data's prefab is used.
		for (int i = 0; i < GM.ariaTilaPrefab.Length; i++)
		{
			if (characterName == GM.ariaTilaPrefab[i].name)
			{
				preview = Instantiate(GM.ariaTilaPrefab[i]);
			}
		}

		if (preview == null)
		{
			preview = Instantiate(statsDB.chaPrefab);
		}

		// The preview starts inactive and is placed at z = -zPos in world space, after being
		// parented.
		preview.SetActive(false);
		preview.transform.localScale = new Vector3(scale, scale, scale);
		preview.transform.SetParent(parent);
		preview.transform.position = new Vector3(0f, 0f, -zPos);

		CharacterStats previewStats = preview.GetComponent<CharacterStats>();
		previewStats.CopyValues(this);
		// CopyValues copied this object's ChaAni and ChaBUI; they are replaced with the preview's
		// own components, and heroSlotStats points back to the source.
		previewStats.heroSlotStats = this;
		previewStats.ChaAni = preview.GetComponent<CharacterAnimation>();
		previewStats.ChaBUI = preview.GetComponent<CharacterBattleUI>();

		// One specific character name gets its animation controller swapped.
		if (previewStats.characterName == "Aria")
		{
			GM.ChangeAriaAnicon(previewStats, null);
		}

		ItemManager.Instance.ChangeItemMesh(previewStats, previewStats);
		previewStats.ChaAni.tileMesh.frames = GM.tileMesh.frames;
		return preview;
	}

	// 레벨에 따라 새 패시브를 활성화할 수 있는지 판정
	public bool CheckPassiveActivatable()
	{
		passiveActivated = 0;
		// Counts owned passives from tier 1 upward; tier 0 is not counted. Allowed totals are 1
		// from level 2, 2 from 4, 3 from 6 and 4 from 8: level 5 with 1 activated returns true,
		// with 2 it returns false.
		for (int i = 1; i < statsDB.passiveTree.Count; i++)
		{
			for (int j = 0; j < statsDB.passiveTree[i].list.Count; j++)
			{
				if (passives.Contains(statsDB.passiveTree[i].list[j]))
				{
					passiveActivated++;
				}
			}
		}

		if (level >= 8)
		{
			if (passiveActivated < 4)
			{
				return true;
			}
		}
		else if (level >= 6)
		{
			if (passiveActivated < 3)
			{
				return true;
			}
		}
		else if (level >= 4)
		{
			if (passiveActivated < 2)
			{
				return true;
			}
		}
		else if (level >= 2 && passiveActivated < 1)
		{
			return true;
		}
		return false;
	}

	public void AddPassiveToTurnBattleContainer(PassiveData passive)
	{
		if (!turnPassives.Contains(passive))
		{
			turnPassives.Add(passive);
		}
		if (!battlePassives.Contains(passive))
		{
			battlePassives.Add(passive);
		}
	}

	// CharacterData의 기본 수치를 적용
	public void ApplyCharacterDB(CharacterData data)
	{
		// Rebuilds stats from data, using the level already on this object. maxHP and maxMP are
		// set here and again in ApplyLevelUp within one frame, so current HP and MP scale once
		// from the first snapshot. Base status is copied before ApplyLevelUp adds growth to it,
		// and the event log, fired passives and post-battle flags are reset.
		portraitImg = data.portraitImg;
		race = data.race;
		job = data.job;
		size = data.size;
		maxActionPoint = data.maxActionPoint;
		maxHP = data.maxHP;
		maxMP = data.maxMP;
		maxArmor = data.maxArmor;
		additionalArmor = 0;
		status.Copy(data.status);
		adjust.Copy(data.adjust);
		resist.Copy(data.resist);
		actionEvents.Clear();
		activatedPassives.Clear();

		if (ChaAni != null)
		{
			ChaAni.stunned = false;
			ChaAni.isSuperArmored = false;
		}

		triggerComa = false;
		triggerDead = false;
		overkilled = false;
		oneShotOneKilled = false;

		ApplyLevelUp(data);
		exploreSkill = data.exploreSkill;
	}

	// 레벨에 따른 성장치와 난이도 보정
	private void ApplyLevelUp(CharacterData data)
	{
		// Growth is (level - 1) steps: level 4 with lvHP 10 adds 30 maxHP, and the status, adjust
		// and resist growth blocks are added once per step.
		maxHP += (level - 1) * data.levelUp.lvHP;
		maxMP += (level - 1) * data.levelUp.lvMP;
		maxArmor += Mathf.RoundToInt((level - 1) * data.levelUp.lvArmor);
		status.damage += Mathf.RoundToInt((level - 1) * data.levelUp.lvDamage);
		status.speed += Mathf.RoundToInt((level - 1) * data.levelUp.lvSpeed);

		for (int i = 0; i < level - 1; i++)
		{
			status.Add(data.levelUp.status);
			adjust.Add(data.levelUp.adjust);
			resist.Add(data.levelUp.resist, false);
		}

		// Non-human characters get difficulty scaling of their damage multiplier: Easy halves it,
		// Hard raises it by half, so 1.2 becomes 1.8.
		if (race != RACE.HUMAN)
		{
			switch (GM.difficulty)
			{
				case GameDifficulty.Easy:
					adjust.damageMultiplier -= adjust.damageMultiplier * 0.5f;
					break;
				case GameDifficulty.Normal:
					break;
				case GameDifficulty.Hard:
					adjust.damageMultiplier += adjust.damageMultiplier * 0.5f;
					break;
			}
		}
	}

	public void SetMentalPassive()
	{
		// Reapplies the current condition percent; wired to the inspector context menu on
		// condition.
		condition.AdjustCondition(condition.percent, this, true, false);
	}

	public void SetRecord(string key, int value, bool absolute = false)
	{
		// Missing keys start at 0; absolute overwrites, otherwise the value is added. Summons and
		// familiars forward the same update to their summonMaker.
		if (!records.ContainsKey(key))
		{
			records.Add(key, 0);
		}

		if (absolute)
		{
			records[key] = value;
		}
		else
		{
			records[key] += value;
		}

		// 소환수와 사역마의 기록은 소환자에게도 남김
		if (race == RACE.SUMMON && summonMaker != null)
		{
			summonMaker.SetRecord(key, value, absolute);
		}
		if (job == JOB.FAMILIAR && summonMaker != null)
		{
			summonMaker.SetRecord(key, value, absolute);
		}

		// Some keys also feed global stats, keyed by job name for humans; damage and heal stats
		// count only for humans in battle, and kills by non-humans go under a special key for one
		// character name or under the data asset's name.
		switch (key)
		{
			case "CompletedQuest":
			case "GotComa":
				RecordManager.Instance.AddStats(job.ToString() + "_" + key, value);
				break;
			case "DealtDamage":
			case "Healed":
				if (GM.gameFlow == GameFlow.Battle && race == RACE.HUMAN)
				{
					RecordManager.Instance.AddStats(job.ToString() + "_" + key, value);
				}
				break;
			case "KilledMonster":
				if (race == RACE.HUMAN)
				{
					RecordManager.Instance.AddStats(job.ToString() + "_" + key, value);
				}
				else if (characterName == "Writer")
				{
					RecordManager.Instance.AddStats("WriterBoss_" + key, value);
				}
				else if (statsDB != null)
				{
					RecordManager.Instance.AddStats(statsDB.name + "_" + key, value);
				}
				break;
		}
	}

	/// <summary>
	/// Missing keys read as 0, which the max-record comparisons in SettleDamageHeal rely on.
	/// </summary>
	public int GetRecord(string key)
	{
		if (records.ContainsKey(key))
		{
			return records[key];
		}
		return 0;
	}

	public void SetDeal(PARAMETER param, int amount, CharacterStats dealMaker, int blocked = 0, bool wasCritical = false, bool wasPenetrated = false)
	{
		// Negative HP or DAMAGE amounts become 0, so losses travel as DAMAGE; MP and ARMOR keep
		// their sign, which is how drains and breaks are queued. The Deal overload adds as it is,
		// without this clamp.
		if (param == PARAMETER.HP || param == PARAMETER.DAMAGE)
		{
			if (amount < 0)
			{
				amount = 0;
			}
		}

		deals.Add(new Deal(param, amount, dealMaker, blocked, wasCritical, wasPenetrated));
	}

	public void SetDeal(Deal deal)
	{
		deals.Add(deal);
	}

	public int GetTotalDeal(PARAMETER param)
	{
		// Sums queued deals of one parameter; the queue is emptied by SettleDamageHeal.
		int total = 0;
		foreach (Deal deal in deals)
		{
			if (deal.param == param)
			{
				total += deal.amount;
			}
		}
		return total;
	}

	// 모든 장비가 지정한 등급 이상인지
	public bool CheckEquipItemRarity(RARITY rarity)
	{
		for (int i = 0; i < equippedItem.Length; i++)
		{
			// An empty slot fails; rarities are compared by their enum order.
			if (equippedItem[i].data == null || equippedItem[i].data.itemRarity < rarity)
			{
				return false;
			}
		}
		return true;
	}

	private void Update()
	{
		// Per-frame clamp of HP and MP to their maxima; also keeps maxArmor from going negative.
		if (HP > maxHP)
		{
			HP = maxHP;
		}
		if (MP > maxMP)
		{
			MP = maxMP;
		}
		if (maxArmor < 0)
		{
			maxArmor = 0;
		}
	}

	private void LateUpdate()
	{
		// Clears the maxHP and maxMP snapshots after each frame, so the next frame's first change
		// takes a new one.
		beforeHP = 0;
		beforeMP = 0;
		beforeMaxHP = 0;
		beforeMaxMP = 0;
	}
}
