using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard.Models;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Office 365 sign-in: trades the refresh token of the signed-in account for a new access
    /// token at the token endpoint the setting "O365TokenUrl" names.
    /// </summary>
    public class Office365Authentication
    {
        /// <summary>
        /// One client for all instances rather than one per call.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();
        private readonly Office365Credentials _credentials;

        public Office365Authentication(Office365Credentials credentials)
        {
            _credentials = credentials;
        }

        /// <summary>
        /// The refresh token the account's sign-in gave out.
        /// </summary>
        public string RefreshToken { get; set; }

        public async Task RefreshTokenSilentlyAsync()
        {
            if (RefreshToken == null)
                throw new InvalidOperationException("Not signed in to Office 365.");
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = RefreshToken });
            using (var response = await HttpClient.PostAsync(ConfigurationManager.AppSettings["O365TokenUrl"], form).ConfigureAwait(false))
            {
                // Parsed before the status check so a refusal can report error_description; a body
                // that is not JSON throws here.
                var token = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException("Office 365 sign-in refused: " + token["error_description"]);
                // Written into the shared credentials, which the calendar service uses when it
                // gets no token of its own.
                _credentials.AccessToken = (string)token["access_token"];
                // If the reply carries no new refresh token, the old one is kept.
                RefreshToken = (string)token["refresh_token"] ?? RefreshToken;
            }
        }
    }
}
