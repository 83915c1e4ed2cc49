/*
 * What an inline plug reports about the data it has stored: its recording status, the number of
 * stored bytes and of sectors to read them in, and how long reading them took.
 */
using System;
using PlugCommandApi.Classes.BTPlug;

namespace DrateMex.Classes.BTPlug.StorageParser
{
    public class StoredDataInfo
    {
        public PlugRecordingParametersEnum Status;
        public uint DataSize;
        public ushort SectorCount;
        public TimeSpan ReadTime;
    }
}
