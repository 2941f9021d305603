/// <summary>
/// The shard a request or a room belongs to; None when no region is known.
/// </summary>
public enum ServerRegion
{
    None,
    Singapore,
    Oregon,
    Ireland,
    Beijing
}
