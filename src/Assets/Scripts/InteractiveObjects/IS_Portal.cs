/*
 * A two-way portal between two dungeon rooms whose look, text keys, button and collider vary by
 * region. At dungeon setup, RunPostProcess picks a free room that is not adjacent, places the
 * partner portal there and links both rooms. It may also lock the pair behind a demanded item.
 * When enabled, the component applies the region's settings and either shows the locked object or
 * resets the animator. Executing either unlocks the portal or moves the party to the linked room.
 * Unlocking fades the lock object and sets both rooms' state to NONE.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class IS_Portal : InteractiveStuff
{
    /// <summary>
    /// These lists, along with sounds, lockedObj, unlockEffects and decorations, are indexed by the
    /// region enum value.
    /// </summary>
    public List<string> localKeys;
    public List<Vector3> buttonPositions;
    public List<Vector2> colliderOffsets;
    public List<Vector2> colliderSizes;
    public List<AudioClip> sounds;
    public BoxCollider2D col;
    public GameObject[] lockedObj;
    public GameObject[] unlockEffects;

    public override void OnEnable()
    {
        base.OnEnable();
        int regionIndex = GM.playingQuest.region.GetHashCode();
        localizingKey = localKeys[regionIndex];
        buttonPosition.transform.localPosition = buttonPositions[regionIndex];
        col.offset = colliderOffsets[regionIndex];
        col.size = colliderSizes[regionIndex];
        foreach (GameObject g in lockedObj)
        {
            if (g != null)
                g.SetActive(false);
        }
        // The animator comes from the region's decoration, not from the component's own object.
        animator = decorations[regionIndex].GetComponent<Animator>();
        if (DM.playerRoom.IS_state == STATE.LOCKED)
        {
            // A locked portal shows its lock object at full scale and opaque white, undoing any
            // earlier fade.
            if (lockedObj[regionIndex] != null)
            {
                lockedObj[regionIndex].SetActive(true);
                lockedObj[regionIndex].transform.localScale = Vector3.one;
                SpriteRenderer sprite = lockedObj[regionIndex].GetComponent<SpriteRenderer>();
                if (sprite != null)
                    sprite.color = Color.white;
            }
            else if (animator != null)
                animator.SetTrigger("Finished");
            // states index 0 holds the unlocked requirements. The locked requirements for region r
            // sit at index r + 1.
            needSkill = states[regionIndex + 1].needSkill;
            needItem = states[regionIndex + 1].needItem;           
        }
        else
        {
            if (animator != null)
                animator.Rebind();
            needSkill = states[0].needSkill;
            needItem = states[0].needItem;
        }
    }

    public override void ShowLocked()
    {
        UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Locked"));
        UM.PreventInput(false);
    }

    public override IEnumerator IE_Execute()
    {
        if (DM.playerRoom.IS_state == STATE.LOCKED)
            UnlockIS();
        else
        {
            Vector3 start = new Vector3(), goal = new Vector3();
            if (DM.playerDirection)
                start = DM.BG.HeroPositionL[7].transform.position;
            else
                start = DM.BG.HeroPositionR[7].transform.position;
            // The goal is this room's interactive-stuff position, and the move targets the linked
            // room through connectedRoom.
            goal = DM.BG.IS_Position[DM.playerRoom.IS_position].transform.position;
            DM.playerRoom.SetEventBool(true);
            button.gameObject.SetActive(false);
            DM.playerRoom.SetEventBool(true);
            
            // The direction passed is SOUTH.
            DM.MovePlayer((int)DUNGEONDIR.SOUTH, start, goal, DM.playerRoom.passage.connectedRoom);
            yield return new WaitForSeconds(0.5f);
            PlayMoveSound();
            if (staminaCost != 0)
                DM.AdjustStamina(-staminaCost);
        }
    }

    public override IEnumerator IE_Unlock()
    {
        // The unlock effect is taken from the object pool and placed slightly in front of the
        // button on z.
        GameObject go = Singleton<ObjectPool>.Instance.PopFromPool(unlockEffects[GM.playingQuest.region.GetHashCode()]);
        go.transform.position = new Vector3(buttonPosition.position.x, buttonPosition.position.y, buttonPosition.position.z - 0.1f);
        // Room states are changed only after the fade finishes.
        yield return StartCoroutine(FadeOutLockedObj(lockedObj[GM.playingQuest.region.GetHashCode()]));
        UM.ShowInteractionMessage(Localization.Get(localizingKey + "_Unlocked"));
        DM.playerRoom.IS_state = STATE.NONE;
        DM.playerRoom.passage.connectedRoom.IS_state = STATE.NONE;
        // The room's interactive stuff is refreshed so the unlocked portal replaces the locked
        // one.
        DM.BG.TurnOnInteractiveStuff(DM.playerRoom);
        UM.PreventInput(false);
    }

    private IEnumerator FadeOutLockedObj(GameObject obj)
    {
        if (obj != null)
        {
            SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                // The colour restarts at opaque white. Alpha drops by deltaTime each frame, so the
                // fade takes about one second.
                Color color = Vector4.one;
                while (sprite.color.a > 0)
                {
                    color.a -= Time.deltaTime;
                    sprite.color = color;
                    yield return null;
                }
            }
            else
            {
                // Without a sprite, the object shrinks by deltaTime per axis each frame. From
                // scale 1 that takes about one second.
                while (obj.transform.localScale.x > 0)
                {
                    obj.transform.localScale = new Vector3(
                        obj.transform.localScale.x - Time.deltaTime,
                        obj.transform.localScale.y - Time.deltaTime,
                        obj.transform.localScale.z - Time.deltaTime
                        );
                    yield return null;
                }
            }
            obj.SetActive(false);
        }
        else
            yield return new WaitForSeconds(1f);
    }

    public void PlayMoveSound()
    {
        SoundManager.Instance.PlaySound(sounds[GM.playingQuest.region.GetHashCode()]);
    }

    public override STATE RunPostProcess(DungeonRoom room)
    {
        // A missing connectedRoom means this room is the first of the pair to be processed. The
        // partner gets linked back, so the else branch handles the second room.
        if (room.passage.connectedRoom == null)
        {
            List<DungeonRoom> enableRooms = new List<DungeonRoom>();
            for (int i = 0; i < DM.rooms.Count; i++)
            {
                if (DM.rooms[i].dungeonEvent == DUNGEONEVENT.NONE)
                    enableRooms.Add(DM.rooms[i]);
            }
            // The room itself and its four neighbours are excluded, so the partner is never the
            // same room or an adjacent one. Removing a null neighbour leaves the list unchanged.
            enableRooms.Remove(room);
            enableRooms.Remove(room.passage.room[(int)DUNGEONDIR.NORTH]);
            enableRooms.Remove(room.passage.room[(int)DUNGEONDIR.SOUTH]);
            enableRooms.Remove(room.passage.room[(int)DUNGEONDIR.EAST]);
            enableRooms.Remove(room.passage.room[(int)DUNGEONDIR.WEST]);
            if (enableRooms.Count > 0)
            {
                DungeonRoom otherRoom = enableRooms[Random.Range(0, enableRooms.Count)];
                otherRoom.dungeonEvent = DUNGEONEVENT.MISC;
                otherRoom.SetISandISPosition("Portal");
                // The link is written in both directions, so when the partner is processed it
                // takes the else branch.
                otherRoom.passage.connectedRoom = room;
                room.passage.connectedRoom = otherRoom;
                // About half the time, a demanded item is attempted. The result is LOCKED only if
                // MakeDemandItem returns true.
                if (Random.Range(0f, 1f) > 0.5f)
                {
                    if (MakeDemandItem(room))
                        return STATE.LOCKED;
                    else
                        return STATE.NONE;
                }              
                else
                    return STATE.NONE;
            }
            else
            {
                // With no valid partner, the portal is removed from this room entirely.
                room.IS_key = string.Empty;
                room.IS = null;
                room.dungeonEvent = DUNGEONEVENT.NONE;
                GameManager.DebugLog("No Portal Available Place");
                return STATE.NONE;
            }
        }
        else
        {
            // A room that is not yet locked may still become locked here. Otherwise its current
            // state is kept.
            if (room.IS_state != STATE.LOCKED)
            {
                if (MakeDemandItem(room))
                    return STATE.LOCKED;
            }
            return room.IS_state;
        }
       
    }

    public override string GetLocalizingKey()
    {
        // The key is also cached in localizingKey before being returned.
        return localizingKey = localKeys[GM.playingQuest.region.GetHashCode()];
    }
}
