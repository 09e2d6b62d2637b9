/*
 * Moves a hero's preview model between a dungeon display parent and this object, and restores its
 * look on each side. SetPreviewCharacterToDungeon builds the model on first use, points the stats
 * at the model's animation and battle UI components, and reattaches buff effects.
 * ResetPreviewCharacterParent clears one-shot effects and parks the model back here, hidden.
 */
using UnityEngine;

public class HeroControl : MonoBehaviour
{
    public CharacterStats stats;
    public CharacterData data;
    public UISprite portrait;
    public UILabel heroName;
    public GameObject previewCharacter;
    public UIGrid buffGrid;

    public void SetPreviewCharacterToDungeon(Transform parent)
    {
        if (previewCharacter == null)
        {
            // The model is created once and reused, so later calls only reparent, rescale and
            // reactivate it.
            previewCharacter = stats.CreatePreviewCharacter(parent, 0.34f, 0);
        }

        stats.ChaAni = previewCharacter.GetComponent<CharacterAnimation>();
        stats.ChaBUI = previewCharacter.GetComponent<CharacterBattleUI>();
        previewCharacter.transform.SetParent(parent);
        previewCharacter.transform.localScale = new Vector3(.34f, .34f, .34f);
        previewCharacter.transform.localPosition = Vector3.zero;
        previewCharacter.transform.localEulerAngles = Vector3.zero;
        previewCharacter.SetActive(true);

        stats.ChaAni.tileMesh.gameObject.SetActive(false);

        // Each current buff's effect is attached again after the move, with the hero's stats
        // passed as both the source and target arguments.
        for (int i = 0; i < stats.buffs.Count; i++)
        {
            stats.buffs[i].AttachBuffEffect(stats.buffs[i], stats, stats);
        }
    }

    public void ResetPreviewCharacterParent()
    {
        var effects = stats.ChaAni.hitPosition.GetComponentsInChildren<EffectControl>();
        foreach (var effect in effects)
        {
            // Only non-looping particle effects go back to the pool; looping ones stay under the
            // hit position.
            if (!effect.particle.main.loop)
            {
                Singleton<ObjectPool>.Instance.PushToPool(effect.gameObject, null);
            }
        }
        // Rebind resets the animator's state before the model is parked, and the tile mesh hidden
        // for the dungeon is shown again below.
        stats.ChaAni.animator.Rebind();
        
        previewCharacter.transform.parent = base.transform;
        previewCharacter.transform.localScale = new Vector3(40, 40, 40);
        previewCharacter.transform.localPosition = new Vector3(0, 100, 0);
        previewCharacter.SetActive(false);

        stats.ChaAni.tileMesh.gameObject.SetActive(true);
    }
}
