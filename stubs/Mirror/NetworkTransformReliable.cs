// Stand-in for Mirror's NetworkTransformReliable: syncs its transform to clients; in one process
// the transform is already shared, so it only marks the object.
namespace Mirror
{
    public class NetworkTransformReliable : NetworkBehaviour
    {
    }
}
