using System;
using System.IO;
using System.Linq;

internal static class CacheFileReader
{
    /// <summary>
    /// Skips a fixed header, then reads a record count; each record is preceded by eight bytes and
    /// one byte that are skipped.
    /// </summary>
    public static DocumentRecord[] ReadRecords(BinaryReader reader)
    {
        reader.ReadUInt32();
        reader.ReadInt64();
        var count = reader.ReadUInt32();
        return Enumerable.Range(1, (int)count).Select(x =>
        {
            reader.ReadInt64();
            reader.ReadByte();
            return ReadRecord(reader);
        }).ToArray();
    }

    private static DocumentRecord ReadRecord(BinaryReader reader)
    {
        var title = reader.ReadString();
        var filePath = reader.ReadString();
        // The stored value is read as DateTime ticks.
        var modified = new DateTime(reader.ReadInt64());
        var revision = reader.ReadInt32();
        var author = reader.ReadString();
        // Only the project name is trimmed.
        var projectName = reader.ReadString().Trim();
        return new DocumentRecord(title, filePath, modified, revision, author, projectName);
    }
}
