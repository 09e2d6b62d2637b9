/*
 * A job-change window for the Aria character. It builds a preview of the character, lets the
 * player pick among job icons, and applies the choice after confirmation. Start hides the current
 * town, dungeon or arena UI, and CloseChangeJob restores it before destroying the window. When
 * item holds data, the change uses up one of that item, and only then is the cancel button shown.
 * SetAriaJob is the shared step that swaps stats, animations and meshes on the preview.
 */
using System.Collections.Generic;
using UnityEngine;
using ECM;

public class SelectAriaJob : MonoBehaviour
{
    public CharacterStats aria;
    public UILabel jobLabel;
    public UILabel jobDescription;
    public Transform preview;
    public List <SelectAriaJobIcon>icons;
    public ItemData shield;
    public OwnItem item;
    public GameObject cancelButton;
    public List <UIGrid>grids;
    
    void Start()
    {
        List <CharacterData> heroList = GameManager.Instance.MakeHireableHeroList();

        foreach(SelectAriaJobIcon icon in icons)
        {
            icon.icon.spriteName = "Job_" + icon.job.ToString();

            // An icon is shown when some hireable hero has its job, or always while the develop
            // button window is active.
            if(heroList.Find(x=>x.job == icon.job) || UIManager.Instance.developButtonWindow.activeInHierarchy)
            {
                icon.gameObject.SetActive(true);
            }
            
            else
            {
                icon.gameObject.SetActive(false);
            }
           
        }

        switch(GameManager.Instance.gameFlow)
        {
            case GameFlow.Town:
                TownManager.Instance.townUI.SetActive(false);
                TownManager.Instance.PopupRandomIdleSpeech(false);
                break;
            case GameFlow.Dungeon:
                DungeonManager.Instance.TurnOnOffDungeonUI(false);
                break;
            case GameFlow.Arena:
                ArenaManager.Instance.arenaUI.SetActive(false);
                break;
            default:
                break;
        }
        
        // The preview is spawned from the first ariaTilaPrefab entry under preview and moved to
        // the Illust layer. Its 2D collider is turned off so it takes no clicks.
        GameObject ariaObject = Instantiate(GameManager.Instance.ariaTilaPrefab[0],preview);
        ChangeLayersRecursively(ariaObject.transform,"Illust");
        ariaObject.transform.localPosition = Vector3.zero;
        aria = ariaObject.GetComponent<CharacterStats>();
        // The preview gets the shield item in equipped slot 1 before any mesh change runs.
        aria.equippedItem[1].data = shield;
        ariaObject.GetComponent<BoxCollider2D>().enabled = false;
        TurnOffIconLight();

        UIManager.Instance.TurnOnOffBGBlur(true);
        // icons[0] starts lit and gets navigation focus, while the preview starts as WARRIOR.
        icons[0].backlight.gameObject.SetActive(true);
        SetAriaJob(JOB.WARRIOR);

        UIManager.Instance.SetNavigation(icons[0].gameObject);

        foreach(UIGrid g in grids)
        {
            g.Reposition();
        }
        cancelButton.SetActive(item.data!= null ? true : false);
    }

    /// <summary>
    /// Walks the whole hierarchy depth-first, giving the root and every descendant the named layer.
    /// </summary>
    public void ChangeLayersRecursively(Transform trans, string name)
    {
        trans.gameObject.layer = LayerMask.NameToLayer(name);
        foreach(Transform child in trans)
        {
            ChangeLayersRecursively(child,name);
        }
    }

    public void SetAriaJob(JOB job)
    {
        aria.job = job;
        // heroDB is indexed by the job's hash code minus one. ConfirmOK uses the same offset for
        // ChangeAriaJob.
        aria.statsDB = GameManager.Instance.heroDB[job.GetHashCode()-1];
        GameManager.Instance.ChangeAriaAnicon(aria);
        // The preview is inactive while its meshes change and is activated afterwards, so its
        // OnDisable and OnEnable handlers run around the change.
        aria.gameObject.SetActive(false);
        ItemManager.Instance.ChangeItemMesh(aria, aria);
        aria.gameObject.SetActive(true);
        jobLabel.text = Localization.Get(job.ToString());
        jobDescription.text = Localization.Get(job + "_Description");
    }

    public void TurnOffIconLight()
    {
        foreach(SelectAriaJobIcon icon in icons)
        {
            icon.backlight.gameObject.SetActive(false);
        }
    }

    public void Confirm()
    {
        // Opens the shared confirm window, which calls ConfirmOK on this object. Before the
        // Quest_Main_Opening switch is met, an extra warning line is added.
        UIManager.Instance.OpenConfirmWindow("ConfirmAriaJob",this,"ConfirmOK");

        if(!GameManager.Instance.CheckSwitchConditions("Quest_Main_Opening"))
        {
            UIManager.Instance.confirm.warning.text += "\n" + Localization.Get("ConfirmAriaJob_Additional");
        }
    }
    
    public void ConfirmOK()
    {
        GameManager.Instance.ChangeAriaJob(aria.job.GetHashCode()-1);
        // When an item is being consumed, one is used up and the item is removed once its quantity
        // reaches zero. item is then cleared.
        if(item.data != null)
        {
            item.quantity--;
            
            if(item.quantity <= 0)
            {
                ItemManager.Instance.RemoveItem(item);
            }
            
            item = null;
        }
        
        // Before Quest_Main_Opening is met, a job-specific dialog may play. That path destroys the
        // window itself, so CloseChangeJob does not run and the game is not saved here.
        if(!GameManager.Instance.CheckSwitchConditions("Quest_Main_Opening"))
        {
            DialogData dialog = GameManager.Instance.GetDialog("Dialog_Dungeon_SelectJob_" + aria.job);
            
            if(dialog != null)
            {
                UIManager.Instance.StartDialog(dialog);
                Destroy(gameObject);
                return;
            }
        }
            
        else
        {
            // Otherwise a message reports the change, and the window closes with a save.
            UIManager.Instance.ShowInteractionMessage(Localization.Get("AriaJobHasChanged"));
        }
        
        CloseChangeJob(true);
    }

    public void CloseChangeJob(bool saveGame)
    {
        // Clears the link to the item slot that the function menu was opened from.
        UIManager.Instance.selectFunction.linkedSlot = null;
        
        switch(GameManager.Instance.gameFlow)
        {
            case GameFlow.Town:
                TownManager.Instance.townUI.SetActive(true);
                TownManager.Instance.PopupRandomIdleSpeech(true);
                break;
            case GameFlow.Dungeon:
                DungeonManager.Instance.TurnOnOffDungeonUI(true);
                break;
            case GameFlow.Arena:
                ArenaManager.Instance.arenaUI.SetActive(true);
                break;
            default:
                break;
        }
        UIManager.Instance.TurnOnOffBGBlur(false);
        UIManager.Instance.gameMenuPanel.gameObject.SetActive(true);
        
        if(saveGame)
        {
            GameManager.Instance.SaveGame();
        }
        
        
        Destroy(gameObject);
    }

    /// <summary>
    /// Cancelling closes the window without saving and without consuming the item.
    /// </summary>
    public void NGUI_CancelChangeJob()
    {
        CloseChangeJob(false);
    }
}
