/*
 * Shows one passive talent row: its icon, name, colored point count, the stat bonuses the current
 * points give, and three perk slots that light up at 5, 10 and 20 points. Initialize must run
 * first, because it stores the avatar and entity the other methods read and captures the material
 * used for unlocked perk backgrounds. UpdatePointUI redraws everything from a point count.
 * AddPoint sends a point change for this passive through the avatar unless the player is inside a
 * dungeon outside test mode.
 */
using Mirror;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Febucci.UI;
using UnityEngine.EventSystems;

public class UI_PassiveElement : MonoBehaviour
{
    public LocalizedString cannotAddPointString = new LocalizedString("UI_PassivePanel_CannotAddPoint");

    public GameObject defaultSelectable;
    public Material grayMaterial;
    /// <summary>
    /// Taken from the level 5 background in Initialize and reused for all three backgrounds once
    /// their threshold is met.
    /// </summary>
    private Material defaultMaterial;

    public TextMeshProUGUI nameText;
    public TextMeshProUGUI pointText;
    public TextMeshProUGUI statText;
    public Image headImage;
    public Image labelImage;
    public Image add1ButtonImage;
    public Image add5ButtonImage;
    public Image addMinus1ButtonImage;
    public Image addMinus5ButtonImage;
    
    public Image lv5PerkBG;
    public TextMeshProUGUI lv5PerkGuideText;

    public Image lv10PerkBG;
    public TextMeshProUGUI lv10PerkGuideText;

    public Image lv20PerkBG;
    public TextMeshProUGUI lv20PerkGuideText;

    [System.NonSerialized]
    public PlayerAvatar avatar;

    [System.NonSerialized]
    public PassiveEntity passiveEntity;

    [System.NonSerialized]
    public int lastPoint;
    
    public void Initialize(PlayerAvatar avatar, PassiveEntity passiveEntity)
    {
        this.avatar = avatar;
        this.passiveEntity = passiveEntity;

        headImage.sprite = passiveEntity.iconImage;
        if (headImage.sprite)
        {
            // Sizes the icon to the sprite's own pixel rect, so a 32 by 48 sprite gets a 32 by 48
            // rect.
            headImage.rectTransform.sizeDelta = new Vector2(headImage.sprite.rect.width, headImage.sprite.rect.height);
        }

        nameText.text = passiveEntity.aName.ToString();
        pointText.color = passiveEntity.mainColor;
        labelImage.color = passiveEntity.mainColor;
        
        add1ButtonImage.sprite = passiveEntity.add1ButtonImage;
        add5ButtonImage.sprite = passiveEntity.add5ButtonImage;
        addMinus1ButtonImage.sprite = passiveEntity.addMinus1ButtonImage;
        addMinus5ButtonImage.sprite = passiveEntity.addMinus5ButtonImage;

        defaultMaterial = lv5PerkBG.material;

        // Each perk slot is shown only when the entity has a prefab for that level; its icon comes
        // from the prefab's PassiveObjectMetadata, or is cleared when the prefab has none.
        lv5PerkBG.gameObject.SetActive(passiveEntity.lv5PerkPrefab);
        if (passiveEntity.lv5PerkPrefab)
        {
            var meta = passiveEntity.lv5PerkPrefab.GetComponent<PassiveObjectMetadata>();
            lv5PerkBG.sprite = meta ? meta.icon : null;
        }

        lv10PerkBG.gameObject.SetActive(passiveEntity.lv10PerkPrefab);
        if (passiveEntity.lv10PerkPrefab)
        {
            var meta = passiveEntity.lv10PerkPrefab.GetComponent<PassiveObjectMetadata>();
            lv10PerkBG.sprite = meta ? meta.icon : null;
        }

        lv20PerkBG.gameObject.SetActive(passiveEntity.lv20PerkPrefab);
        if (passiveEntity.lv20PerkPrefab)
        {
            var meta = passiveEntity.lv20PerkPrefab.GetComponent<PassiveObjectMetadata>();
            lv20PerkBG.sprite = meta ? meta.icon : null;
        }

        int point = avatar.GetPassiveStat(passiveEntity.id);

        UpdatePointUI(point);
        lastPoint = point;
    }

    public void UpdatePointUI(int point)
    {
        pointText.text = point.ToString();

        StringBuilder stb = new StringBuilder();
        foreach(string statId in passiveEntity.addStats)
        {
            var entity = StatusDatabase.CreateStatusEntity(statId);
            // Bonuses scale linearly with points: a stat whose base value is 2 shows 6 at 3
            // points.
            entity.SetValue(entity.Value * point);
            stb.AppendLine(entity.ToString(false, false, true));
        }
        // Trim drops the line break that AppendLine leaves after the last stat.
        statText.text = stb.ToString().Trim();

        // Thresholds are inclusive: at exactly 10 points the level 5 and 10 perks show white and
        // unlocked while the level 20 perk stays gray.
        lv5PerkGuideText.color = point >= 5 ? Color.white : Color.gray;
        lv10PerkGuideText.color = point >= 10 ? Color.white : Color.gray;
        lv20PerkGuideText.color = point >= 20 ? Color.white : Color.gray;

        lv5PerkBG.material = point >= 5 ? defaultMaterial : grayMaterial;
        lv10PerkBG.material = point >= 10 ? defaultMaterial : grayMaterial;
        lv20PerkBG.material = point >= 20 ? defaultMaterial : grayMaterial;
    }

    public void AddPoint(int amount)
    {
        // Points cannot change inside a dungeon unless test mode is on; a missing IsInDungeon
        // entry allows the change.
        if (DungeonManager.Instance.dungeonEnvironment.TryGetValue("IsInDungeon", out int isInDungeon))
        {
            if (isInDungeon != 0 && !ScreenFader.Instance.IsTestMode)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotAddPointString.ToString(), 3, false); //.UI_PassivePanel_CannotAddPoint
                return;
            }
        }
        
        // The expected total is computed from the avatar's stat before CmdAddPassiveStat is
        // called, so 3 current points plus an amount of 5 records 8 in lastPoint.
        int newPoint = avatar.GetPassiveStat(passiveEntity.id) + amount;
        avatar.CmdAddPassiveStat(passiveEntity.id, amount, false);

        lastPoint = newPoint;
    }
}
