using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The reward choice of a Sephirite: SetSephirite shows its rewards for the player (and the level
/// controller when it came from a level-up); Select takes reward idx into the given inventory cell
/// (x or y negative: the first free one) through PlayerAvatar.SelectSephiriteReward, idx -1 takes
/// nothing (Skip). A reopen from the player with the next queued Sephirite shows that one, null closes.
/// Open shows a card (a copy of elementPrefab under content) a reward; a left click on a card takes
/// that reward into the first free cell.
/// </summary>
public class UI_SephiriteRewardPanel : UIBase
{
    public UI_SephiriteRewardElement elementPrefab;
    public Transform content;

    readonly List<UI_SephiriteRewardElement> cards = new List<UI_SephiriteRewardElement>();
    public Sephirite Sephirite { get; private set; }
    PlayerAvatar player;
    LevelController controller;

    public void SetSephirite(Sephirite sephirite, PlayerAvatar player, LevelController controller)
    {
        if (this.player) this.player.OnSephiriteUIReopenlientside -= Reopen;
        Sephirite = sephirite;
        this.player = player;
        this.controller = controller;
        if (player) player.OnSephiriteUIReopenlientside += Reopen;
    }

    public void Select(int idx, ItemPosition inventory)
    {
        if (Sephirite && player) player.SelectSephiriteReward(Sephirite, idx, inventory);
    }

    /// <summary>Takes none of the rewards (the panel's skip button), as a full bag may have to.</summary>
    public void Skip()
    {
        Select(-1, new ItemPosition(-1, -1));
    }

    void Reopen(Sephirite next)
    {
        if (next)
        {
            Sephirite = next;
            ShowCards();
        }
        else Close();
    }

    public override void OnOpened()
    {
        ShowCards();
    }

    public override void OnClosed()
    {
        ClearCards();
    }

    void ShowCards()
    {
        ClearCards();
        if (!Sephirite) return;
        foreach (SephiriteRewardMetadata reward in Sephirite.Rewards)
        {
            UI_SephiriteRewardElement card = Instantiate(elementPrefab, content);
            card.name = "Reward" + cards.Count;
            card.Initialize(Sephirite, false, reward);
            card.OnLeftClicked += clicked => Select(cards.IndexOf(clicked), new ItemPosition(-1, -1));
            cards.Add(card);
        }
    }

    void ClearCards()
    {
        foreach (UI_SephiriteRewardElement card in cards) Destroy(card.gameObject);
        cards.Clear();
    }
}
