using System;

/// <summary>
/// One entry of the recent-files cache; immutable after construction.
/// </summary>
internal class DocumentRecord
{
    private readonly string _title;
    private readonly string _filePath;
    private readonly DateTime _modified;
    public string Title => _title;
    public string FilePath => _filePath;
    public DateTime Modified => _modified;
    public int Revision { get; }
    public string Author { get; }
    public string ProjectName { get; }

    public DocumentRecord(string title, string filePath, DateTime modified, int revision, string author, string projectName)
    {
        _title = title;
        _filePath = filePath;
        _modified = modified;
        Revision = revision;
        Author = author;
        ProjectName = projectName;
    }
}
