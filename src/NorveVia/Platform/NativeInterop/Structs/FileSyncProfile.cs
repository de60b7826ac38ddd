/*
 * Settings of a file-sync profile: its storage GUID and the backup it refers to.
 */
using System;
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Platform.NativeInterop.Structs;

public class FileSyncProfile : IUnknownStruct
{
    public Guid StorageGUID;
    public BackupInfo Backup;
}
