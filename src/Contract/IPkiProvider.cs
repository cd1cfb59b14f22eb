/*
 * These are the types the host and a provider exchange. In the example and the tests, the host
 * calls Initialize with a logger, then fills a CertificateEnrollData and passes it to Enroll,
 * which returns a CertificateEnrollResult. IPkiProviderInfo describes a provider before it is
 * used. Each enum has a single member, which is therefore also its default value.
 */
using System.Collections.Generic;
using log4net;

namespace IXVEVO.OBRANO.Contract
{
    /// <summary>
    /// The host's contract for a provider that enrolls certificates.
    /// </summary>
    public interface IPkiProvider
    {
        void Initialize(ILog logger);

        CertificateEnrollResult Enroll(CertificateEnrollData certData);

        bool CanGenerateCsr { get; }
    }

    /// <summary>
    /// What the host learns about a provider before it enrolls: its name, the extended parameters
    /// it needs and how it authenticates.
    /// </summary>
    public interface IPkiProviderInfo
    {
        string PkiProviderName { get; }

        List<PkiExtendedParamters> ExtendedParameters { get; }

        AuthenticationType PKIAuthenticationType { get; }
    }

    public enum AuthenticationType
    {
        ClientCertificate
    }

    public enum PkiParamDataType
    {
        String
    }

    public enum EnrollmentStatus
    {
        Enrolled
    }

    public class PkiExtendedParamters
    {
        public string Name { get; set; }

        public PkiParamDataType PkiParamterDataType { get; set; }
    }

    public class SubjectAlternativeName
    {
        public string Name { get; set; }
    }

    public class PkiCsrParameters
    {
        public string CommonName { get; set; }

        public string Organization { get; set; }

        public string OrganizationUnit { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Country { get; set; }
    }

    public class CertificateEnrollData
    {
        public string ClientRequestId { get; set; }

        /// <summary>
        /// Keys are extended parameter names. The example maps every listed name and stores null
        /// for any name not given on its command line.
        /// </summary>
        public Dictionary<string, string> ExtendedParams { get; set; }

        public string CsrString { get; set; }

        public PkiCsrParameters PkiCsrParameters { get; set; }

        public List<SubjectAlternativeName> SubjectAlternativeNames { get; set; }
    }

    public class CertificateEnrollResult
    {
        /// <summary>
        /// ClientRequestId can be set only here. A new result's Status already reads Enrolled, the
        /// enum's only and default member, until it is changed.
        /// </summary>
        public CertificateEnrollResult(string clientRequestId)
        {
            ClientRequestId = clientRequestId;
        }

        public string ClientRequestId { get; private set; }

        public string PkiProviderName { get; set; }

        public EnrollmentStatus Status { get; set; }

        public string SignedCertString { get; set; }
    }
}
