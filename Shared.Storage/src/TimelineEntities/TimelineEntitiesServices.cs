// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
namespace Shared.Storage.TimelineEntities
{
    /// <summary>
    /// Declares no members, so an implementing class needs no code.
    /// </summary>
    public interface IEntityValuesMergeStrategy
    {
    }

    /// <summary>
    /// Implements IEntityValuesMergeStrategy without members of its own.
    /// </summary>
    public class PrivateChangeWinsMergeStrategy : IEntityValuesMergeStrategy
    {
    }

    public class FolderService
    {
    }

    public class GroupService
    {
    }

    public class FolderReader
    {
    }

    public class GroupReader
    {
    }

    public class GroupListReader
    {
    }

    public class TimelineEntityService
    {
    }

    public class FolderServiceChangeGenerator
    {
    }

    public class GroupServiceChangeGenerator
    {
    }

    public class GroupListServiceChangeGenerator
    {
    }

    public class ActivityService
    {
    }

    public class ActivityServiceChangeGenerator
    {
    }
}
