// The authority's enrollment service (WS-Trust) as a service reference: written by hand in the
// shape a WSDL tool generates, beside RequestSecurityTokenResponseType in SymantecEnroll.cs, with
// only the members that this library calls.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace IXVEVO.OBRANO.VS_WSTEP
{
    /// <summary>
    /// The action joins WsTrust, which ends in '/', directly with "RST/Issue", giving the WS-Trust
    /// issue action. ReplyAction "*" accepts a reply with any action.
    /// </summary>
    [ServiceContract(Namespace = SecurityTokenServiceClient.WsTrust,
        ConfigurationName = "IXVEVO.OBRANO.VS_WSTEP.SecurityTokenService")]
    public interface SecurityTokenService
    {
        [OperationContract(Action = SecurityTokenServiceClient.WsTrust + "RST/Issue", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        RequestSecurityTokenResponse1 RequestSecurityToken(RequestSecurityToken request);
    }

    public class SecurityTokenServiceClient : ClientBase<SecurityTokenService>, SecurityTokenService
    {
        public const string WsTrust = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/";

        public const string Enrollment = "http://schemas.verisign.com/pkiservices/2009/07/enrollment";

        public const string Secext =
            "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        public SecurityTokenServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public RequestSecurityTokenResponse1 RequestSecurityToken(RequestSecurityToken request)
        {
            return Channel.RequestSecurityToken(request);
        }
    }

    // [XmlElement] repeats the body member's namespace, where Mono's WCF client takes it from.
    [MessageContract(IsWrapped = false)]
    public class RequestSecurityToken
    {
        /// <summary>
        /// C# forbids a member named like its enclosing type, so the field is called
        /// RequestSecurityToken1. Name restores the element name RequestSecurityToken in the
        /// WS-Trust namespace.
        /// </summary>
        [MessageBodyMember(Name = "RequestSecurityToken", Namespace = SecurityTokenServiceClient.WsTrust, Order = 0)]
        [XmlElement(Namespace = SecurityTokenServiceClient.WsTrust)]
        public RequestSecurityTokenType RequestSecurityToken1;
    }

    [MessageContract(IsWrapped = false)]
    public class RequestSecurityTokenResponse1
    {
        [MessageBodyMember(Namespace = SecurityTokenServiceClient.WsTrust, Order = 0)]
        [XmlElement(Namespace = SecurityTokenServiceClient.WsTrust)]
        public RequestSecurityTokenResponseType RequestSecurityTokenResponse;
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.WsTrust)]
    public class RequestSecurityTokenType
    {
        [XmlElement("RequestVSSecurityToken", Namespace = SecurityTokenServiceClient.Enrollment)]
        public RequestVSSecurityTokenEnrollmentType Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.Enrollment)]
    public class RequestVSSecurityTokenEnrollmentType
    {
        public string clientTransactionID { get; set; }

        public string certificateProfileID { get; set; }

        /// <summary>
        /// The XmlSerializer always writes enum properties here, so requestType and tokenType
        /// always go out carrying their only values, the URIs given in XmlEnum.
        /// </summary>
        public RequestTypeEnum requestType { get; set; }

        public string version { get; set; }

        public TokenType tokenType { get; set; }

        [XmlElement("binarySecurityToken")]
        public BinarySecurityTokenType[] binarySecurityToken { get; set; }

        [XmlElement("nameValuePair")]
        public NameValueType[] nameValuePair { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.WsTrust)]
    public enum RequestTypeEnum
    {
        [XmlEnum("http://docs.oasis-open.org/ws-sx/ws-trust/200512/Issue")]
        httpdocsoasisopenorgwssxwstrust200512Issue
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.Enrollment)]
    public enum TokenType
    {
        [XmlEnum("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#PKCS7")]
        httpdocsoasisopenorgwss200401oasis200401wssx509tokenprofile10PKCS7
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.Secext)]
    public class AttributedString
    {
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.Secext)]
    public class BinarySecurityTokenType : AttributedString
    {
        [XmlAttribute]
        public string ValueType { get; set; }

        [XmlAttribute]
        public string EncodingType { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.Enrollment)]
    public class NameValueType
    {
        public string name { get; set; }

        public string value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.Enrollment)]
    public class RequestVSSecurityTokenResponseEnrollmentType
    {
        public RequestedVSSecurityTokenType requestedVSSecurityToken { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = SecurityTokenServiceClient.Enrollment)]
    public class RequestedVSSecurityTokenType
    {
        [XmlElement("BinarySecurityToken", typeof(BinarySecurityTokenType), Namespace = SecurityTokenServiceClient.Secext)]
        public object[] Items { get; set; }
    }
}
