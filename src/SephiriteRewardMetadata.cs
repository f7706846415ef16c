/// <summary>One item a Sephirite offers: the item entity and the instance id the item gets if it is chosen.</summary>
public class SephiriteRewardMetadata
{
    public int entityID;
    public int instanceID;

    public SephiriteRewardMetadata(int entityID, int instanceID)
    {
        this.entityID = entityID;
        this.instanceID = instanceID;
    }
}
