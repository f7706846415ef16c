/// <summary>
/// A component whose random rolls come from a seed handed out when its object is placed (by the
/// floor's spawners and reward spawners), so the same floor seed gives the same rolls.
/// </summary>
public interface IRandomID
{
    void SetRandomID(int id);
}
