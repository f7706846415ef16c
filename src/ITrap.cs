/// <summary>
/// A trap of a battle area, armed while the area's battle runs.
/// </summary>
public interface ITrap
{
    void SetAvailable(bool available);
}
