using Mirror;
using UnityEngine;

/// <summary>
/// What a unit leaves when it dies, on the server: every player gains its exp plus the spawner's
/// EXP bonus (none when that comes to zero or less), and with randomDropMoneyPercent chance every
/// player gets money.
/// </summary>
public class DropItemOnDie : NetworkBehaviour
{
    public int exp = 10;
    public int money = 5;
    public int randomDropMoneyPercent;
    private int expBonus;
    private int expBonusPercent;

    private void Awake()
    {
        GetComponent<UnitAvatar>().OnDie += OnUnitDie;
    }

    /// <summary>Adds bonus to the exp given, then raises it by bonusPercent.</summary>
    public void SetEXPBonus(int bonus, int bonusPercent = 0)
    {
        expBonus = bonus;
        expBonusPercent = bonusPercent;
    }

    private void OnUnitDie(DamageInstance diedFrom)
    {
        if (!isServer)
        {
            return;
        }

        int amount = (exp + expBonus) * (100 + expBonusPercent) / 100;
        bool dropMoney = Random.Range(0, 100) < randomDropMoneyPercent;
        foreach (PlayerSpawner player in PlayerSpawner.MultiplayerList)
        {
            if (amount > 0 && player.PlayerAvatar.TryGetComponent(out LevelController level))
            {
                level.AddExp(amount);
            }
            if (dropMoney)
            {
                player.PlayerAvatar.AddMoney(money);
            }
        }
    }
}
