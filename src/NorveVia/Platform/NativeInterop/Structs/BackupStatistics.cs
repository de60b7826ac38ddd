/*
 * Progress of a profile's run: stage, completion percent, error count, file counts and total size,
 * and when the run started and finished.
 */
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Platform.NativeInterop.Structs;

/// <summary>
/// StartTime and FinishTime are FILETIME values.
/// </summary>
public class BackupStatistics : IUnknownStruct
{
    public int LastError;
    public int Stage;
    public int Completion;
    public int Errors;
    public int CurObjectProgress;
    public long TotalFiles;
    public long TotalSize;
    public long FilesProcessed;
    public long SkippedFiles;
    public long StartTime;
    public long FinishTime;
}
