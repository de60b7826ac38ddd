/*
 * A profile's full record: name and state from ProfileBase, plus settings and run statistics.
 */
namespace NorveVia.Platform.NativeInterop.Structs;

public class Profile : ProfileBase
{
    public Cfg Profile1;
    public BackupStatistics statistics;
}
