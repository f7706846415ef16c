/// <summary>
/// The reward choice of a Sephirite: SetSephirite shows its rewards for the player (and the level
/// controller when it came from a level-up); Select takes reward idx into the given inventory cell
/// (x or y negative: the first free one) through PlayerAvatar.SelectSephiriteReward, idx -1 takes
/// nothing. A reopen from the player with the next queued Sephirite shows that one, null closes.
/// </summary>
public class UI_SephiriteRewardPanel : UIBase
{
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

    void Reopen(Sephirite next)
    {
        if (next) Sephirite = next;
        else Close();
    }
}
