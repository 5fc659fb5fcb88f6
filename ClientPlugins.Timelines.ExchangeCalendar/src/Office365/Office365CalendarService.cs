using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard.Models;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Reads Office 365 calendar entries over Exchange Web Services with an OAuth access token.
    /// </summary>
    public class Office365CalendarService
    {
        private readonly Office365Credentials _credentials;

        public Office365CalendarService(Office365Credentials credentials)
        {
            _credentials = credentials;
        }

        /// <summary>
        /// The entries between from and to, read with accessToken, or with the global credentials'
        /// token when it is null.
        /// </summary>
        public Task<IEnumerable<CalendarItemType>> GetCalendarItems(DateTime from, DateTime to, string accessToken)
        {
            // The WCF call blocks, so it runs on a pool thread and the caller's await does not.
            return Task.Run(() =>
            {
                using var client = new ExchangeServicePortTypeClient(new BasicHttpBinding(BasicHttpSecurityMode.Transport), new EndpointAddress(ConfigurationManager.AppSettings["O365WebServiceUrl"]));
                // The scope makes OperationContext.Current this channel's context; the header and
                // the call must both happen inside it.
                using (new OperationContextScope(client.InnerChannel))
                {
                    var request = new HttpRequestMessageProperty();
                    // The token is read when the call runs, so a refresh finished just before is
                    // used.
                    request.Headers[HttpRequestHeader.Authorization] = "Bearer " + (accessToken ?? _credentials.AccessToken);
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = request;
                    // Items are read before the scope and the client are disposed.
                    return ExchangeCalendarService.GetCalendarItems(client, new CalendarViewType
                    {
                        StartDate = from,
                        EndDate = to,
                        MaxEntriesReturned = 100,
                        MaxEntriesReturnedSpecified = true
                    });
                }
            });
        }
    }
}
