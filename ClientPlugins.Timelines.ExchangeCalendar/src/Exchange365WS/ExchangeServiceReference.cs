using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    /// <summary>
    /// The Exchange Web Services reference: the FindItem operation and the types it carries, in the
    /// schema's messages and types namespaces.
    /// </summary>
    internal static class Namespaces
    {
        /// <summary>
        /// These must match the server's schema namespaces character for character; an element in
        /// any other namespace is not matched when the reply is read.
        /// </summary>
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [ServiceContract(Namespace = Namespaces.Messages)]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// Action is sent as the SOAP action of the request; ReplyAction "*" accepts a reply with
        /// any action.
        /// </summary>
        [OperationContract(Action = Namespaces.Messages + "/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        FindItemResponse FindItem(FindItemRequest request);
    }

    /// <summary>
    /// A WCF client for the contract; ClientBase is disposable, so callers wrap it in using.
    /// </summary>
    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    /// <summary>
    /// Unwrapped: the FindItem element is the body itself, with no extra wrapper element around it.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        /// <summary>
        /// Each of these fields is sent as a SOAP header in the types namespace.
        /// </summary>
        [MessageHeader(Namespace = Namespaces.Types)]
        public ExchangeImpersonationType ExchangeImpersonation;

        [MessageHeader(Namespace = Namespaces.Types)]
        public SerializedSecurityContextType SerializedSecurityContext;

        [MessageHeader(Namespace = Namespaces.Types)]
        public MailboxCultureType MailboxCulture;

        [MessageHeader(Namespace = Namespaces.Types)]
        public RequestServerVersion RequestServerVersion;

        [MessageHeader(Namespace = Namespaces.Types)]
        public DateTimePrecisionType DateTimePrecision;

        [MessageHeader(Namespace = Namespaces.Types)]
        public TimeZoneContextType TimeZoneContext;

        [MessageBodyMember(Namespace = Namespaces.Messages, Order = 0)]
        [XmlElement(Namespace = Namespaces.Messages)]
        public FindItemType FindItem;

        public FindItemRequest()
        {
        }

        public FindItemRequest(ExchangeImpersonationType exchangeImpersonation, SerializedSecurityContextType serializedSecurityContext, MailboxCultureType mailboxCulture, RequestServerVersion requestServerVersion, DateTimePrecisionType dateTimePrecision, TimeZoneContextType timeZoneContext, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            SerializedSecurityContext = serializedSecurityContext;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            DateTimePrecision = dateTimePrecision;
            TimeZoneContext = timeZoneContext;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        /// <summary>
        /// Name maps this field to the FindItemResponse element; C# forbids a member named like its
        /// enclosing class.
        /// </summary>
        [MessageBodyMember(Name = "FindItemResponse", Namespace = Namespaces.Messages, Order = 0)]
        [XmlElement(ElementName = "FindItemResponse", Namespace = Namespaces.Messages)]
        public FindItemResponseType FindItemResponse1;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ExchangeImpersonationType
    {
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class SerializedSecurityContextType
    {
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class MailboxCultureType
    {
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class RequestServerVersion
    {
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class TimeZoneContextType
    {
    }

    /// <summary>
    /// Enum member names are the wire text, so renaming one changes what is sent or accepted.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public enum DateTimePrecisionType
    {
        Seconds,
        Milliseconds,
    }

    [XmlType(Namespace = Namespaces.Messages)]
    public class FindItemType
    {
        /// <summary>
        /// XmlSerializer requires Order on every element of a type once one has it; these fix the
        /// schema's element sequence.
        /// </summary>
        [XmlElement(Order = 0)]
        public ItemResponseShapeType ItemShape;

        /// <summary>
        /// Written as a CalendarView element only when the value is a CalendarViewType, the one
        /// mapped subtype.
        /// </summary>
        [XmlElement("CalendarView", typeof(CalendarViewType), Order = 1)]
        public BasePagingType Item;

        [XmlArray(Order = 2)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Namespaces.Types, IsNullable = false)]
        public BaseFolderIdType[] ParentFolderIds;

        /// <summary>
        /// Always written, as there is no Specified flag; an unset value is Shallow, the enum's
        /// first member.
        /// </summary>
        [XmlAttribute]
        public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
        Default,
        AllProperties,
    }

    [XmlType(Namespace = Namespaces.Types)]
    public enum ItemQueryTraversalType
    {
        Shallow,
        SoftDeleted,
        Associated,
    }

    [XmlInclude(typeof(CalendarViewType))]
    [XmlType(Namespace = Namespaces.Types)]
    public abstract class BasePagingType
    {
        [XmlAttribute]
        public int MaxEntriesReturned;

        /// <summary>
        /// XmlSerializer writes MaxEntriesReturned only when this flag is true; the flag itself is
        /// never written.
        /// </summary>
        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class CalendarViewType : BasePagingType
    {
        /// <summary>
        /// No Specified flag, so both dates are always sent; an unset one goes out as
        /// DateTime.MinValue.
        /// </summary>
        [XmlAttribute]
        public System.DateTime StartDate;

        [XmlAttribute]
        public System.DateTime EndDate;
    }

    [XmlInclude(typeof(DistinguishedFolderIdType))]
    [XmlType(Namespace = Namespaces.Types)]
    public abstract class BaseFolderIdType
    {
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public enum DistinguishedFolderIdNameType
    {
        /// <summary>
        /// Lower case because the member name is the wire value.
        /// </summary>
        calendar,
    }

    [XmlType(Namespace = Namespaces.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = Namespaces.Messages)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items;
    }

    [XmlInclude(typeof(FindItemResponseMessageType))]
    [XmlType(Namespace = Namespaces.Messages)]
    public class ResponseMessageType
    {
        public string MessageText;

        public string ResponseCode;

        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error,
    }

    [XmlType(Namespace = Namespaces.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class FindItemParentType
    {
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class ArrayOfRealItemsType
    {
        /// <summary>
        /// Each child becomes CalendarItemType or ItemType by its element name, so one array can
        /// mix both.
        /// </summary>
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        [XmlElement("Item", typeof(ItemType))]
        public ItemType[] Items;
    }

    [XmlInclude(typeof(CalendarItemType))]
    [XmlType(Namespace = Namespaces.Types)]
    public class ItemType
    {
        public string Subject;
    }

    [XmlType(Namespace = Namespaces.Types)]
    public class CalendarItemType : ItemType
    {
        public System.DateTime Start;

        /// <summary>
        /// False when the reply has no Start element; Start then keeps its default.
        /// </summary>
        [XmlIgnore]
        public bool StartSpecified;

        public System.DateTime End;

        [XmlIgnore]
        public bool EndSpecified;
    }
}
