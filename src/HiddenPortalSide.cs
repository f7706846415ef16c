/// <summary>
/// Which way a hidden rift's passage runs: the origin side must be broken open, while the target
/// side opens as soon as the pair is connected.
/// </summary>
public enum HiddenPortalSide
{
    FromOriginToTarget,
    FromTargetToOrigin
}
