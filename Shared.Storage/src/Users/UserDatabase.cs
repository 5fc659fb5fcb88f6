using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Users
{
    public interface IUserSource
    {
        string Username { get; }
    }

    public class ServerUser : IUserSource
    {
        public int UserId { get; set; }

        public string Username { get; set; }

        public bool IsMarkedAsDeleted { get; set; }
    }

    public class UserDatabaseQuery
    {
        /// <summary>
        /// A null id list means no id filter, so only users marked as deleted are excluded.
        /// </summary>
        public static readonly UserDatabaseQuery AllNotMarkedAsDeleted = new UserDatabaseQuery(null);

        private readonly int[] _userIds;

        /// <summary>
        /// Private, so queries come only from AllNotMarkedAsDeleted and WithUserIds.
        /// </summary>
        private UserDatabaseQuery(int[] userIds)
        {
            _userIds = userIds;
        }

        /// <summary>
        /// Ignores this instance's ids; the result filters only by the ids given. For example,
        /// WithUserIds(3, 7) matches users 3 and 7. An empty array matches nobody, and an explicit
        /// null matches everyone not deleted.
        /// </summary>
        public UserDatabaseQuery WithUserIds(params int[] userIds) => new UserDatabaseQuery(userIds);

        /// <summary>
        /// A deleted user never matches, even when its id is listed.
        /// </summary>
        public bool Matches(ServerUser user) => !user.IsMarkedAsDeleted && (_userIds == null || _userIds.Contains(user.UserId));
    }

    public interface IUserDatabase
    {
        Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Users stored as documents of type "User".
    /// </summary>
    public class UserDatabase : IUserDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public UserDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Maps "User" documents to ServerUser before any GetAsync call.
            _documentDatabase.Configure(DocumentConfiguration.Create<ServerUser>().SetDocumentType("User"));
        }

        /// <summary>
        /// Loads every user document and filters in memory, so cost follows the total number of
        /// users, not the number matched. Returns an empty array when none match.
        /// </summary>
        public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
        {
            return (await _documentDatabase.GetAsync<ServerUser>(DocumentQuery.All, cancellationToken).ConfigureAwait(false))
                .Where(query.Matches)
                .ToArray();
        }
    }
}
