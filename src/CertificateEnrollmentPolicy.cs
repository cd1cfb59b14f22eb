// The authority's certificate policy service as a service reference: written by hand in the shape
// a WSDL tool generates, with only the members that this library calls.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace IXVEVO.OBRANO.CertificateEnrollmentPolicy
{
    /// <summary>
    /// ConfigurationName names this contract for endpoint configuration, but policyClient below is
    /// given its binding and address directly. The SOAP action is the namespace plus
    /// "/requestPolicies", and ReplyAction "*" accepts a reply with any action.
    /// </summary>
    [ServiceContract(Namespace = policyClient.Namespace,
        ConfigurationName = "IXVEVO.OBRANO.CertificateEnrollmentPolicy.policy")]
    public interface policy
    {
        /// <summary>
        /// SupportFaults = true makes the XmlSerializer read SOAP faults in the reply, as it reads
        /// the message bodies.
        /// </summary>
        [OperationContract(Action = policyClient.Namespace + "/requestPolicies", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        requestPoliciesResponse requestPolicies(requestPoliciesRequest request);
    }

    /// <summary>
    /// Every call goes through ClientBase's Channel, which WCF builds from the binding and address
    /// passed to the constructor.
    /// </summary>
    public class policyClient : ClientBase<policy>, policy
    {
        public const string Namespace = "http://schemas.verisign.com/pkiservices/2009/07/policy";

        public policyClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public requestPoliciesResponse requestPolicies(requestPoliciesRequest request)
        {
            return Channel.requestPolicies(request);
        }
    }

    // [XmlElement] repeats the body member's namespace, where Mono's WCF client takes it from.
    [MessageContract(IsWrapped = false)]
    public class requestPoliciesRequest
    {
        /// <summary>
        /// With IsWrapped = false, the SOAP body holds the getPolicies element itself, with no
        /// wrapper element around it.
        /// </summary>
        [MessageBodyMember(Namespace = policyClient.Namespace, Order = 0)]
        [XmlElement(Namespace = policyClient.Namespace)]
        public getPolicies getPolicies;

        public requestPoliciesRequest()
        {
        }

        public requestPoliciesRequest(getPolicies getPolicies)
        {
            this.getPolicies = getPolicies;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class requestPoliciesResponse
    {
        [MessageBodyMember(Namespace = policyClient.Namespace, Order = 0)]
        [XmlElement(Namespace = policyClient.Namespace)]
        public getPoliciesResponse getPoliciesResponse;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = policyClient.Namespace)]
    public class getPolicies
    {
        /// <summary>
        /// A null version or transaction ID is left out of the request, because the XmlSerializer
        /// writes no element for a null reference here.
        /// </summary>
        public string version { get; set; }

        public string clientTransactionID { get; set; }

        public RequestFilter requestFilter { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class RequestFilter
    {
        [XmlArrayItem("oid")]
        public string[] policyIDs { get; set; }
    }

    /// <summary>
    /// XmlRoot fixes the namespace this type takes when it is the document root. The stored policy
    /// XML read by SymantecPolicyResponseParserTests has this form, with getPoliciesResponse as its
    /// root.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = policyClient.Namespace)]
    [XmlRoot(Namespace = policyClient.Namespace, IsNullable = false)]
    public class getPoliciesResponse
    {
        public Response response { get; set; }

        /// <summary>
        /// This is the OID table. A policy's algorithmOIDReference holds an oIDReferenceID from
        /// this table. In the parser tests, reference 7 resolves to 1.2.840.113549.1.1.1, and
        /// reference 8, which is absent, resolves to null.
        /// </summary>
        [XmlArrayItem("oID")]
        public OID[] oIDs { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class Response
    {
        [XmlArrayItem("policy")]
        public PolicyType[] policies { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class OID
    {
        public string oIDReferenceID { get; set; }

        public string value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class PolicyType
    {
        public Attributes attributes { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class Attributes
    {
        public PrivateKeyAttributes privateKeyAttributes { get; set; }

        public SubjectNameInfo subjectNameInfo { get; set; }

        [XmlArrayItem("extension")]
        public Extension[] extensions { get; set; }

        public AttributeNameValuePairType seatIdInfo { get; set; }

        public SystemInfo systemInfo { get; set; }

        public CertificateValidity certificateValidity { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class PrivateKeyAttributes
    {
        /// <summary>
        /// If the keysize element is absent, the value stays at the default 0.
        /// </summary>
        public int keysize { get; set; }

        public string algorithmOIDReference { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class SubjectNameInfo
    {
        /// <summary>
        /// XmlElement on an array writes one subjectNameAttribute element per entry with no
        /// wrapper. The XmlArrayItem members above work differently: they nest their entries inside
        /// an element named after the property.
        /// </summary>
        [XmlElement("subjectNameAttribute")]
        public subjectNameAttribute[] subjectNameAttribute { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class subjectNameAttribute
    {
        [XmlElement("subjectNameAttributeNameValuePair")]
        public AttributeNameValuePairType[] subjectNameAttributeNameValuePair { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class Extension
    {
        public ExtensionSyntax extensionSyntax { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class ExtensionSyntax
    {
        [XmlElement("attributeNameValuePair")]
        public AttributeNameValuePairType[] Items { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class SystemInfo
    {
        [XmlElement("searchCertificateData")]
        public AttributeNameValuePairType[] searchCertificateData { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class CertificateValidity
    {
        /// <summary>
        /// The type is unsigned, so a negative day count in the reply fails to deserialize.
        /// </summary>
        public ulong renewalPeriodDays { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class AttributeNameValuePairType
    {
        public AttributeNameValue attributeNameValue { get; set; }

        public AttributeNameValueProperty attributeNameValueProperty { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class AttributeNameValue
    {
        /// <summary>
        /// XmlText takes the element's text as it stands, such as "$common_name" with its leading
        /// '$'.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = policyClient.Namespace)]
    public class AttributeNameValueProperty
    {
        /// <summary>
        /// Because the type is nullable, an absent mandatory element gives null rather than false.
        /// An empty attributeNameValueProperty is such a case, and the parser test expects null for
        /// dnsName from it.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public bool? mandatory { get; set; }
    }
}
