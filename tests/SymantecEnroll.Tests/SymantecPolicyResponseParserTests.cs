/*
 * Checks SymantecPolicyResponseParser against one fixed policy reply. The reply is parsed, the
 * result is wrapped in a service response, and the stored copy is parsed again. The test then
 * reads the key size, algorithm OID, renewal period, and the name/value pairs with their mandatory
 * flags.
 */
using System.Collections.Generic;
using IXVEVO.OBRANO.CertificateEnrollmentPolicy;
using Xunit;

namespace IXVEVO.OBRANO.Tests
{
    public class SymantecPolicyResponseParserTests
    {
        /// <summary>
        /// The policy holds common_name twice: as mandatory in the subject and as optional in an
        /// extension. It gives dnsName no mandatory flag, and it points its algorithm at reference
        /// 7 of the OID table.
        /// </summary>
        private const string PolicyXml =
            @"<getPoliciesResponse xmlns=""http://schemas.verisign.com/pkiservices/2009/07/policy"">
  <response><policies><policy><attributes>
    <privateKeyAttributes><keysize>4096</keysize><algorithmOIDReference>7</algorithmOIDReference></privateKeyAttributes>
    <subjectNameInfo><subjectNameAttribute><subjectNameAttributeNameValuePair>
      <attributeNameValue>$common_name</attributeNameValue>
      <attributeNameValueProperty><mandatory>true</mandatory></attributeNameValueProperty>
    </subjectNameAttributeNameValuePair></subjectNameAttribute></subjectNameInfo>
    <extensions><extension><extensionSyntax>
      <attributeNameValuePair>
        <attributeNameValue>$common_name</attributeNameValue>
        <attributeNameValueProperty><mandatory>false</mandatory></attributeNameValueProperty>
      </attributeNameValuePair>
      <attributeNameValuePair>
        <attributeNameValue>$dnsName</attributeNameValue>
        <attributeNameValueProperty />
      </attributeNameValuePair>
    </extensionSyntax></extension></extensions>
    <seatIdInfo>
      <attributeNameValue>$seat_id</attributeNameValue>
      <attributeNameValueProperty><mandatory>true</mandatory></attributeNameValueProperty>
    </seatIdInfo>
    <systemInfo><searchCertificateData>
      <attributeNameValue>$email</attributeNameValue>
      <attributeNameValueProperty><mandatory>false</mandatory></attributeNameValueProperty>
    </searchCertificateData></systemInfo>
    <certificateValidity><renewalPeriodDays>30</renewalPeriodDays></certificateValidity>
  </attributes></policy></policies></response>
  <oIDs>
    <oID><oIDReferenceID>6</oIDReferenceID><value>1.2.840.10045.2.1</value></oID>
    <oID><oIDReferenceID>7</oIDReferenceID><value>1.2.840.113549.1.1.1</value></oID>
  </oIDs>
</getPoliciesResponse>";

        [Fact]
        public void ReadsAStoredProfile()
        {
            // The copy kept in PolicyXML of a parser built from a service response reads back the same.
            var response = new requestPoliciesResponse
            {
                getPoliciesResponse = new SymantecPolicyResponseParser(PolicyXml).GetPoliciesResponse
            };
            var parser = new SymantecPolicyResponseParser(new SymantecPolicyResponseParser(response).PolicyXML);

            Assert.Equal(4096, parser.GetKeySize());
            Assert.Equal("1.2.840.113549.1.1.1", parser.GetKeyGenAlgorithmFromPolicy());
            Assert.Equal(30UL, parser.GetRenewalPeriodDays());
            // The expected results are as follows. common_name keeps the subject entry's true
            // rather than the extension's false, and dnsName, having no flag, gives null. The seat
            // ID keeps its leading '$' while the other names lose theirs, and the search data
            // gives email false.
            var expected = new Dictionary<string, bool?>
            {
                { "common_name", true }, { "dnsName", null }, { "$seat_id", true }, { "email", false }
            };
            Assert.Equal(expected, parser.GetNameValuePairFromPolicy());
        }

        [Fact]
        public void AnAlgorithmMissingFromTheOidTableIsNull()
        {
            // Reference 8 matches neither table entry, 6 or 7, so the algorithm is expected to be
            // null rather than an exception.
            var parser = new SymantecPolicyResponseParser(PolicyXml.Replace(
                "<algorithmOIDReference>7</algorithmOIDReference>", "<algorithmOIDReference>8</algorithmOIDReference>"));

            Assert.Null(parser.GetKeyGenAlgorithmFromPolicy());
        }
    }
}
