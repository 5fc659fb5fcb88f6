/*
 * Checks whether a user source's username looks like an email address, and returns false for a
 * null or empty username.
 */
using System.Text.RegularExpressions;

namespace Shared.Storage.Users
{
    public static class IUserSourceExtensions
    {
        public static bool ValidateEmail(this IUserSource userSource)
        {
            if (string.IsNullOrEmpty(userSource.Username))
            {
                return false;
            }

            // matches a subset of emails, based on https://msdn.microsoft.com/en-us/library/01escwtf(v=vs.110).aspx
            const string emailRegex = @"^[a-z0-9!#$%&'*+/=?^_`{|}~.-]+@[a-z0-9-]+(\.[a-z0-9-]+)*$";
            // The match ignores case, so upper-case letters pass just as lower-case ones do, while
            // a space anywhere makes it fail. The pattern is built again on every call.
            var r = new Regex(emailRegex, RegexOptions.IgnoreCase);
            return r.IsMatch(userSource.Username);
        }
    }
}
