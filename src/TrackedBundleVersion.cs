/*
 * Keeps a table of bundle versions, each paired with a sequential id, along with a history list in
 * release order and a pointer to the current entry. Other code reads Current.version, for example
 * the %VERSION% email placeholder and the Version parameter of the configuration request. The
 * static Instance is built once when the class is first used, and its constructor fills history
 * from the static entries.
 */
using System.Collections;

public class TrackedBundleVersion
{
	/// <summary>
	/// Non-generic ArrayList holding the version entries from oldest to newest; items come back as
	/// object and need a cast.
	/// </summary>
	public ArrayList history = new ArrayList();

	/// <summary>
	/// Read by EmailSender for the %BUNDLEID% placeholder.
	/// </summary>
	public static readonly string bundleIdentifier = "com.zentenix.neon";

	/// <summary>
	/// Ids start at 0 and rise by one per entry, so an entry's id equals its index in history. For
	/// example, Version_1_0_1_0 has id 2 and sits at history[2].
	/// </summary>
	public static readonly TrackedBundleVersionInfo Version_0_1_0_0  = new TrackedBundleVersionInfo("0.1.0.0" , 0);
	public static readonly TrackedBundleVersionInfo Version_1_0_0_0  = new TrackedBundleVersionInfo("1.0.0.0" , 1);
	public static readonly TrackedBundleVersionInfo Version_1_0_1_0  = new TrackedBundleVersionInfo("1.0.1.0" , 2);
	public static readonly TrackedBundleVersionInfo Version_1_0_2_0  = new TrackedBundleVersionInfo("1.0.2.0" , 3);
	public static readonly TrackedBundleVersionInfo Version_1_1_3_0  = new TrackedBundleVersionInfo("1.1.3.0" , 4);
	public static readonly TrackedBundleVersionInfo Version_1_1_4_0  = new TrackedBundleVersionInfo("1.1.4.0" , 5);
	public static readonly TrackedBundleVersionInfo Version_1_1_5_0  = new TrackedBundleVersionInfo("1.1.5.0" , 6);
	public static readonly TrackedBundleVersionInfo Version_1_2_0_0  = new TrackedBundleVersionInfo("1.2.0.0" , 7);
	public static readonly TrackedBundleVersionInfo Version_1_2_1_0  = new TrackedBundleVersionInfo("1.2.1.0" , 8);
	public static readonly TrackedBundleVersionInfo Version_1_3_0_0  = new TrackedBundleVersionInfo("1.3.0.0" , 9);
	public static readonly TrackedBundleVersionInfo Version_1_3_1_0  = new TrackedBundleVersionInfo("1.3.1.0" , 10);
	public static readonly TrackedBundleVersionInfo Version_1_3_2_0  = new TrackedBundleVersionInfo("1.3.2.0" , 11);
	public static readonly TrackedBundleVersionInfo Version_1_3_3_0  = new TrackedBundleVersionInfo("1.3.3.0" , 12);
	public static readonly TrackedBundleVersionInfo Version_1_3_4_0  = new TrackedBundleVersionInfo("1.3.4.0" , 13);
	public static readonly TrackedBundleVersionInfo Version_1_4_0_0  = new TrackedBundleVersionInfo("1.4.0.0" , 14);
	public static readonly TrackedBundleVersionInfo Version_1_4_0    = new TrackedBundleVersionInfo("1.4.0"   , 15);
	public static readonly TrackedBundleVersionInfo Version_1_4_1    = new TrackedBundleVersionInfo("1.4.1"   , 16);
	public static readonly TrackedBundleVersionInfo Version_1_4_2    = new TrackedBundleVersionInfo("1.4.2"   , 17);
	public static readonly TrackedBundleVersionInfo Version_1_5_0    = new TrackedBundleVersionInfo("1.5.0"   , 18);
	public static readonly TrackedBundleVersionInfo Version_1_5_1    = new TrackedBundleVersionInfo("1.5.1"   , 19);
	public static readonly TrackedBundleVersionInfo Version_1_6_0    = new TrackedBundleVersionInfo("1.6.0"   , 20);
	public static readonly TrackedBundleVersionInfo Version_1_6_1    = new TrackedBundleVersionInfo("1.6.1"   , 21);
	public static readonly TrackedBundleVersionInfo Version_1_6_2    = new TrackedBundleVersionInfo("1.6.2"   , 22);
	public static readonly TrackedBundleVersionInfo Version_1_6_3    = new TrackedBundleVersionInfo("1.6.3"   , 23);
	public static readonly TrackedBundleVersionInfo Version_1_6_4    = new TrackedBundleVersionInfo("1.6.4"   , 24);
	public static readonly TrackedBundleVersionInfo Version_1_6_5    = new TrackedBundleVersionInfo("1.6.5"   , 25);
	public static readonly TrackedBundleVersionInfo Version_1_6_6    = new TrackedBundleVersionInfo("1.6.6"   , 26);
	public static readonly TrackedBundleVersionInfo Version_1_7_0    = new TrackedBundleVersionInfo("1.7.0"   , 27);
	public static readonly TrackedBundleVersionInfo Version_1_8_0    = new TrackedBundleVersionInfo("1.8.0"   , 28);
	public static readonly TrackedBundleVersionInfo Version_1_8_1    = new TrackedBundleVersionInfo("1.8.1"   , 29);
	public static readonly TrackedBundleVersionInfo Version_1_8_2    = new TrackedBundleVersionInfo("1.8.2"   , 30);
	public static readonly TrackedBundleVersionInfo Version_1_8_3    = new TrackedBundleVersionInfo("1.8.3"   , 31);
	public static readonly TrackedBundleVersionInfo Version_1_8_4    = new TrackedBundleVersionInfo("1.8.4"   , 32);
	public static readonly TrackedBundleVersionInfo Version_1_8_5    = new TrackedBundleVersionInfo("1.8.5"   , 33);
	public static readonly TrackedBundleVersionInfo Version_1_8_6    = new TrackedBundleVersionInfo("1.8.6"   , 34);
	public static readonly TrackedBundleVersionInfo Version_1_8_7    = new TrackedBundleVersionInfo("1.8.7"   , 35);
	// second argument to TrackedBundleVersionInfo should always be the
	// id of the previous version + 1

	public TrackedBundleVersionInfo current = Version_1_8_7;
	// current should always be set to the latest

	public static readonly TrackedBundleVersion Instance = new TrackedBundleVersion();

	/// <summary>
	/// Static shortcut to the singleton's current entry; it is the newest entry only as long as
	/// current is kept pointing at it.
	/// </summary>
	public static TrackedBundleVersionInfo Current
	{
		get { return Instance.current; }
	}

	/// <summary>
	/// A literal, not derived from current or from the table, so changing either one leaves this
	/// value as it is.
	/// </summary>
	public static int CurrentAndroidBundleVersionCode
	{
		get { return 10080700; }
	}

	/// <summary>
	/// Static fields initialize in declaration order, so Instance is created after every Version
	/// field above; declared earlier, this constructor would add nulls. The current field is set
	/// before this body runs, which is why the last Add can use it.
	/// </summary>
	public TrackedBundleVersion()
	{
		// Entries are added oldest first, so each index matches the entry's id.
		history.Add(Version_0_1_0_0);
		history.Add(Version_1_0_0_0);
		history.Add(Version_1_0_1_0);
		history.Add(Version_1_0_2_0);
		history.Add(Version_1_1_3_0);
		history.Add(Version_1_1_4_0);
		history.Add(Version_1_1_5_0);
		history.Add(Version_1_2_0_0);
		history.Add(Version_1_2_1_0);
		history.Add(Version_1_3_0_0);
		history.Add(Version_1_3_1_0);
		history.Add(Version_1_3_2_0);
		history.Add(Version_1_3_3_0);
		history.Add(Version_1_3_4_0);
		history.Add(Version_1_4_0_0);
		history.Add(Version_1_4_0);
		history.Add(Version_1_4_1);
		history.Add(Version_1_4_2);
		history.Add(Version_1_5_0);
		history.Add(Version_1_5_1);
		history.Add(Version_1_6_0);
		history.Add(Version_1_6_1);
		history.Add(Version_1_6_2);
		history.Add(Version_1_6_3);
		history.Add(Version_1_6_4);
		history.Add(Version_1_6_5);
		history.Add(Version_1_6_6);
		history.Add(Version_1_7_0);
		history.Add(Version_1_8_0);
		history.Add(Version_1_8_1);
		history.Add(Version_1_8_2);
		history.Add(Version_1_8_3);
		history.Add(Version_1_8_4);
		history.Add(Version_1_8_5);
		history.Add(Version_1_8_6);
		// Adds current rather than naming Version_1_8_7, so history ends with whatever current is
		// initialized to.
		history.Add(current);
	}
}
