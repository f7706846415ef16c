/// <summary>
/// The kind of goods an NPC sells when its stock is made procedurally; None for an NPC that sells nothing.
/// </summary>
public enum EProceduralMerchantType
{
    None,
}
