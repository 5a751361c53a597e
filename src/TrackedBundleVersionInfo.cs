/// <summary>
/// One released version: its version string and its id, counted from 0 in release order.
/// </summary>
public class TrackedBundleVersionInfo
{
	public readonly string version;
	public readonly int id;

	public TrackedBundleVersionInfo(string version, int id)
	{
		this.version = version;
		this.id = id;
	}
}
