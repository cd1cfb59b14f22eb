using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.OBRANO.Contract;
using IXVEVO.OBRANO.Contract.Exception;
using log4net;
using Xunit;

namespace IXVEVO.OBRANO.Tests
{
    /// <summary>
    /// Enrolls through SymantecEnroll as the host does, against the stand-in services of stubs/PkiServer,
    /// which must be running. The profile OIDs are those of stubs/PkiServer/profiles.xml.
    /// </summary>
    public class SymantecEnrollTests
    {
        private const string FirstProfile = "1.3.6.1.4.1.99999.1.1";
        private const string SecondProfile = "1.3.6.1.4.1.99999.1.2";

        private readonly SymantecEnroll provider = new SymantecEnroll();

        public SymantecEnrollTests()
        {
            provider.Initialize(LogManager.GetLogger(typeof(SymantecEnrollTests)));
        }

        private CertificateEnrollData EnrollData(string profileOid)
        {
            // Relies on the order of ExtendedParameters: the first name gets the RA name and the
            // second gets the profile OID, so reordering that list breaks these tests.
            var names = provider.ExtendedParameters.Select(parameter => parameter.Name).ToArray();
            return new CertificateEnrollData
            {
                ClientRequestId = Guid.NewGuid().ToString(),
                ExtendedParams = new Dictionary<string, string> { { names[0], "Enrollment RA" }, { names[1], profileOid } },
                CsrString = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.csr")),
                PkiCsrParameters = new PkiCsrParameters
                {
                    CommonName = "host.example.com",
                    Organization = "Example Org",
                    OrganizationUnit = "Test Unit",
                    City = "Springfield",
                    State = "Oregon",
                    Country = "US"
                },
                SubjectAlternativeNames = new[] { "host.example.com", "10.1.2.3", "www.example.com" }
                    .Select(name => new SubjectAlternativeName { Name = name }).ToList()
            };
        }

        private static X509Certificate2 Certificate(CertificateEnrollResult result)
        {
            Assert.Equal(EnrollmentStatus.Enrolled, result.Status);
            var signedCms = new SignedCms();
            signedCms.Decode(Convert.FromBase64String(result.SignedCertString));
            return signedCms.Certificates[0];
        }

        private static void AssertAlternativeNames(X509Certificate2 certificate)
        {
            var extension = certificate.Extensions["2.5.29.17"];
            Assert.Contains("DNS Name=host.example.com", extension.Format(false));
            Assert.Contains("DNS Name=www.example.com", extension.Format(false));
            // Mono's format does not name IP entries: 10.1.2.3 is looked for as encoded, tag [7], length 4.
            Assert.Contains("87-04-0A-01-02-03", BitConverter.ToString(extension.RawData));
        }

        [Fact]
        public void EnrollsTheCsrWithTheProfilesMandatoryValues()
        {
            var certificate = Certificate(provider.Enroll(EnrollData(FirstProfile)));

            // For the first profile, all six subject values are expected in the certificate.
            Assert.Equal("CN=host.example.com, O=Example Org, OU=Test Unit, L=Springfield, S=Oregon, C=US", certificate.Subject);
            AssertAlternativeNames(certificate);
        }

        [Fact]
        public void SendsTheIpAddressAndAllDnsNamesOfTheSecondProfile()
        {
            var certificate = Certificate(provider.Enroll(EnrollData(SecondProfile)));

            // EnrollData fills all six subject values, yet for this profile only the common name
            // is expected in the subject. All three alternative names are still expected to
            // arrive.
            Assert.Equal("CN=host.example.com", certificate.Subject);
            AssertAlternativeNames(certificate);
        }

        [Fact]
        public void RejectsMissingValues()
        {
            var emptyCity = EnrollData(FirstProfile);
            emptyCity.PkiCsrParameters.City = "";
            // For the first profile, an empty city counts as a missing value. A null profile OID
            // and null data are expected to be rejected with the same exception type.
            Assert.Throws<ParametersNotAvalibleException>(() => provider.Enroll(emptyCity));
            Assert.Throws<ParametersNotAvalibleException>(() => provider.Enroll(EnrollData(null)));
            Assert.Throws<ParametersNotAvalibleException>(() => provider.Enroll(null));
        }

        [Fact]
        public void WrapsTheAuthoritysFaults()
        {
            Assert.Throws<PolicyFetchException>(() => provider.Enroll(EnrollData("1.3.6.1.4.1.99999.9.9")));
            var emptyCsr = EnrollData(FirstProfile);
            emptyCsr.CsrString = "";
            Assert.Throws<CertificateEnrollFaultException>(() => provider.Enroll(emptyCsr));
        }
    }
}
