/// <summary>
/// A pool of league panels that adds nothing to ObjectPool.
/// </summary>
public class PVPLeaguesMenuPanelsPool : ObjectPool<PVPLeaguesMenuPanel>
{
}
