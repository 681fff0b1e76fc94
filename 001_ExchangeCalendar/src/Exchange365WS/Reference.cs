// The web-service client of the legacy Exchange calendar service, in the form a WCF client
// generator gives it, with only the operation and the types the legacy service reads.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    public static class Namespaces
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ExchangeImpersonationType { }

    [XmlType(Namespace = Namespaces.Types)]
    public class MailboxCultureType { }

    [XmlType(Namespace = Namespaces.Types)]
    public class RequestServerVersion { }

    [XmlType(Namespace = Namespaces.Types)]
    public class TimeZoneContextType { }

    [XmlType(Namespace = Namespaces.Types)]
    public class ManagementRoleType { }

    [XmlType(Namespace = Namespaces.Types)]
    public enum DateTimePrecisionType { Seconds, Milliseconds }

    [XmlType(Namespace = Namespaces.Types)]
    public enum DistinguishedFolderIdNameType { calendar }

    [XmlType(Namespace = Namespaces.Types)]
    public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }

    [XmlType(Namespace = Namespaces.Types)]
    public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

    [XmlType(Namespace = Namespaces.Messages)]
    public enum ResponseClassType { Success, Warning, Error }

    [XmlInclude(typeof(DistinguishedFolderIdType))]
    [XmlType(Namespace = Namespaces.Types)]
    public abstract class BaseFolderIdType { }

    [XmlType(Namespace = Namespaces.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    [XmlInclude(typeof(CalendarViewType))]
    [XmlType(Namespace = Namespaces.Messages)]
    public abstract class BasePagingType
    {
        [XmlAttribute]
        public int MaxEntriesReturned { get; set; }

        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class CalendarViewType : BasePagingType
    {
        [XmlAttribute]
        public DateTime StartDate { get; set; }

        [XmlAttribute]
        public DateTime EndDate { get; set; }
    }

    [XmlType(Namespace = Namespaces.Messages)]
    public class FindItemType
    {
        public ItemResponseShapeType ItemShape { get; set; }

        [XmlElement("CalendarView", typeof(CalendarViewType))]
        public BasePagingType Item { get; set; }

        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Namespaces.Types)]
        public BaseFolderIdType[] ParentFolderIds { get; set; }

        [XmlAttribute]
        public ItemQueryTraversalType Traversal { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ItemIdType
    {
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlInclude(typeof(CalendarItemType))]
    [XmlType(Namespace = Namespaces.Types)]
    public class ItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }

        [XmlArrayItem("String", IsNullable = false)]
        public string[] Categories { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class CalendarItemType : ItemType
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
        public string Location { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ArrayOfRealItemsType
    {
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        public ItemType[] Items { get; set; }
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class FindItemParentType
    {
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item { get; set; }
    }

    [XmlInclude(typeof(FindItemResponseMessageType))]
    [XmlType(Namespace = Namespaces.Messages)]
    public class ResponseMessageType
    {
        public string MessageText { get; set; }
        public string ResponseCode { get; set; }

        [XmlAttribute]
        public ResponseClassType ResponseClass { get; set; }
    }

    [XmlType(Namespace = Namespaces.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    [XmlType(Namespace = Namespaces.Messages)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items { get; set; }
    }

    [XmlType(Namespace = Namespaces.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = Namespaces.Types)]
        public ExchangeImpersonationType ExchangeImpersonation;

        [MessageHeader(Namespace = Namespaces.Types)]
        public MailboxCultureType MailboxCulture;

        [MessageHeader(Namespace = Namespaces.Types)]
        public RequestServerVersion RequestVersion;

        [MessageHeader(Namespace = Namespaces.Types)]
        public TimeZoneContextType TimeZoneContext;

        [MessageHeader(Namespace = Namespaces.Types)]
        public DateTimePrecisionType DateTimePrecision;

        [MessageHeader(Namespace = Namespaces.Types)]
        public ManagementRoleType ManagementRole;

        [MessageBodyMember(Namespace = Namespaces.Messages, Order = 0)]
        public FindItemType FindItem;

        public FindItemRequest()
        {
        }

        public FindItemRequest(ExchangeImpersonationType exchangeImpersonation, MailboxCultureType mailboxCulture, RequestServerVersion requestVersion, TimeZoneContextType timeZoneContext, DateTimePrecisionType dateTimePrecision, ManagementRoleType managementRole, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            MailboxCulture = mailboxCulture;
            RequestVersion = requestVersion;
            TimeZoneContext = timeZoneContext;
            DateTimePrecision = dateTimePrecision;
            ManagementRole = managementRole;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        [MessageBodyMember(Name = "FindItemResponse", Namespace = Namespaces.Messages, Order = 0)]
        public FindItemResponseType FindItemResponse1;
    }

    [ServiceContract(Namespace = Namespaces.Messages, ConfigurationName = "Exchange365WS.ExchangeServicePortType")]
    public interface ExchangeServicePortType
    {
        [OperationContract(Action = Namespaces.Messages + "/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        FindItemResponse FindItem(FindItemRequest request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }
}
