using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
	/// <summary>
	/// Builds and sends FindItem requests for the mailbox's calendar folder.
	/// </summary>
	public class ExchangeCalendarService
	{
		/// <summary>
		/// Reads calendar entries with basic username and password over HTTPS transport security.
		/// </summary>
		public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
		{
			// A missing setting makes the indexer return null and the Uri constructor throw.
			var uri = new Uri(ConfigurationManager.AppSettings["O365WebServiceUrl"]);
			var binding = new BasicHttpBinding();
			binding.Security.Mode = BasicHttpSecurityMode.Transport;
			binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
			var endpointAddress = new EndpointAddress(uri);
			// Disposed when this method returns; the returned sequence wraps an array already
			// read, so enumerating it later needs no open client.
			using var exchangeService = new ExchangeServicePortTypeClient(binding, endpointAddress);
			exchangeService.ClientCredentials.UserName.UserName = username;
			exchangeService.ClientCredentials.UserName.Password = password;
			// The server returns at most 100 entries for the range.
			var calendarView = new CalendarViewType
			{
				StartDate = @from,
				EndDate = to,
				MaxEntriesReturned = 100,
				MaxEntriesReturnedSpecified = true
			};
			return GetCalendarItems(exchangeService, calendarView);
		}

		/// <summary>
		/// Shared by both services; the caller sets credentials or headers on the client
		/// beforehand.
		/// </summary>
		internal static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient exchangeServicePortTypeClient, CalendarViewType calendarView)
		{
			var findItemType = new FindItemType
			{
				ParentFolderIds = new BaseFolderIdType[]
				{
					new DistinguishedFolderIdType()
				}
			};
			((DistinguishedFolderIdType)findItemType.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
			// Shallow traversal searches only the calendar folder itself, not subfolders.
			findItemType.Traversal = ItemQueryTraversalType.Shallow;

			var itemResponseShape = new ItemResponseShapeType
			{
				BaseShape = DefaultShapeNamesType.AllProperties
			};
			findItemType.ItemShape = itemResponseShape;
			findItemType.Item = calendarView;
			var responseType = exchangeServicePortTypeClient.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItemType));
			// Only the first response message is checked, as a single folder is queried.
			if (responseType.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
			{
				// Non-success response codes surface as a plain Exception carrying the server's
				// code and text.
				throw new Exception($"Response code: {responseType.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}: {responseType.FindItemResponse1.ResponseMessages.Items[0].MessageText}");
			}

			// With a CalendarView the result is an ArrayOfRealItemsType; the cast fails if the
			// shape differs.
			var itemType = (ArrayOfRealItemsType)((FindItemResponseMessageType)responseType.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;
			// No matching items gives null Items; return an empty sequence so callers need no null
			// check.
			if (itemType.Items == null)
				return new CalendarItemType[] { };

			// Lazy cast; a non-calendar item throws only when enumerated.
			return itemType.Items.Cast<CalendarItemType>();
		}
	}
}
