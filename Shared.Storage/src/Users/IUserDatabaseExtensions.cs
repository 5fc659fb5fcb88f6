using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Users
{
    public static class IUserDatabaseExtensions
    {
        /// <summary>
        /// Users marked as deleted are left out.
        /// </summary>
        public static async Task<ServerUser[]> GetAllUsersAsync(this IUserDatabase userDatabase, CancellationToken cancellationToken)
        {
            return await userDatabase
                .GetAsync(Users.UserDatabaseQuery.AllNotMarkedAsDeleted, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Return specified users. The returned users might not be in the same order as their id's.
        /// </summary>
        public static async Task<ServerUser[]> GetUsersAsync(this IUserDatabase userDatabase, CancellationToken cancellationToken, params int[] userIds)
        {
            // Deleted users are left out, so the result can hold fewer users than ids passed.
            return await userDatabase
                .GetAsync(Users.UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserIds(userIds), cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
