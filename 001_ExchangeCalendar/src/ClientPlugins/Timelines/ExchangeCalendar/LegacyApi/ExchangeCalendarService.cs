/*
 * Fetches calendar entries for one account and date range from an Exchange Web Services endpoint.
 * The public method builds a SOAP client over HTTPS with Basic credentials, taking the endpoint
 * address from ResourceStrings and the entry limit from ConstantAccessor. It then passes the
 * client and a calendar view to the private overload, which sends a single FindItem request
 * against the calendar folder and unwraps the reply. The client is aborted once that call returns
 * or throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        // Exchange 365
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            // The address comes from the string table, so an unknown key throws
            // KeyNotFoundException here, before any network work.
            Uri uri = new Uri(ResourceStrings.GetString(20916));
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
            // Transport security with Basic credentials sends the user name and password over TLS,
            // so the binding rejects an address that doesn't use https.
            basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            basicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            EndpointAddress remoteAddress = new EndpointAddress(uri, Array.Empty<AddressHeader>());
            ExchangeServicePortTypeClient client = new ExchangeServicePortTypeClient(basicHttpBinding, remoteAddress);
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;
            // The server expands recurring meetings into single occurrences inside the
            // StartDate–EndDate window; MaxEntriesReturnedSpecified must be true or the XML
            // serializer leaves the limit out.
            CalendarViewType calendarView = new CalendarViewType
            {
                StartDate = from,
                EndDate = to,
                MaxEntriesReturned = ConstantAccessor.GetInt32(16),
                MaxEntriesReturnedSpecified = true
            };
            try
            {
                return GetCalendarItems(client, calendarView);
            }
            finally
            {
                // The items are read by now; the channel is released on success and on failure.
                client.Abort();
            }
        }

        private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType calendarView)
        {
            FindItemType findItemType = new FindItemType();
            findItemType.ParentFolderIds = new DistinguishedFolderIdType[]
            {
                new DistinguishedFolderIdType { Id = DistinguishedFolderIdNameType.calendar }
            };
            findItemType.Traversal = ItemQueryTraversalType.Shallow;
            ItemResponseShapeType itemShape = new ItemResponseShapeType
            {
                BaseShape = (DefaultShapeNamesType)ConstantAccessor.GetInt32(8)
            };
            findItemType.ItemShape = itemShape;
            findItemType.Item = calendarView;

            // Only the time-precision header is set; every other header slot is passed as null.
            FindItemResponse findItemResponse = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItemType));

            // The request names one folder, so only the first response message is examined.
            ResponseMessageType responseMessage = findItemResponse.FindItemResponse1.ResponseMessages.Items[0];
            if (responseMessage.ResponseClass != ResponseClassType.Success)
            {
                throw new Exception(string.Format(ResourceStrings.GetString(22103), responseMessage.ResponseCode, responseMessage.MessageText));
            }

            // Both casts throw InvalidCastException if the message or its root folder item has
            // another runtime type.
            ArrayOfRealItemsType items = (ArrayOfRealItemsType)((FindItemResponseMessageType)responseMessage).RootFolder.Item;
            if (items.Items is null)
            {
                // An empty array is returned instead of null, so callers can always enumerate the
                // result.
                return Array.Empty<CalendarItemType>();
            }

            // Cast is deferred, so a non-calendar item raises InvalidCastException only when the
            // caller enumerates that far.
            return items.Items.Cast<CalendarItemType>();
        }
    }
}
