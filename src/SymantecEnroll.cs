/*
 * Enrolls a certificate with a Symantec PKI through two SOAP services, a policy service and a
 * token service, both authenticated with an RA client certificate. Enroll stores the request.
 * EnrollCertificate then reads the profile OID and the RA subject name from the extended
 * parameters, creates the service clients if they do not exist yet, fetches the certificate
 * profile, and has SymantecPolicyResponseParser turn it into a map of attribute names to mandatory
 * flags. GetTheNameValuePairsToBePassed fills those attributes from the CSR parameters and subject
 * alternative names. The caller's PKCS#10 CSR and those pairs go to the token service, and the
 * first returned token string becomes the signed certificate. The service clients, the last policy
 * response, the RA subject name and the name-value list are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Xml.Serialization;
using IXVEVO.OBRANO.CertificateEnrollmentPolicy;
using IXVEVO.OBRANO.Contract;
using IXVEVO.OBRANO.Contract.Exception;
using IXVEVO.OBRANO.VS_WSTEP;
using log4net;

namespace IXVEVO.OBRANO
{
    /// <summary>
    /// PKI provider that cannot build its own CSR and authenticates to the PKI with a client
    /// certificate; Initialize must supply a logger before Enroll, because every path, including
    /// the null-argument check, logs through it.
    /// </summary>
    public class SymantecEnroll : IPkiProvider, IPkiProviderInfo
    {
        private ILog Logger;

        /// <summary>
        /// Value type placed on the binary security token so the token service reads the token's
        /// content as a PKCS#10 request.
        /// </summary>
        private const string PKCS10_Request =
            "http://schemas.verisign.com/pkiservices/2009/07/PKCS10";

        /// <summary>
        /// Encoding type for the same token, declaring its Value as base64 text, which is the form
        /// the CSR string is expected to take.
        /// </summary>
        private const string BASE64BINARYFORMAT =
            "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd#base64binary";

        /// <summary>
        /// Version string sent both in the getPolicies request and in the enrollment request.
        /// </summary>
        private const string REQUESTVERSION = "2.0";

        /// <summary>
        /// Policy attribute names matched in GetTheNameValuePairsToBePassed against keys from
        /// GetNameValuePairFromPolicy, which strips any leading "$" before using them as keys.
        /// </summary>
        private const string SEAT_ID = "seat_id";
        private const string COMMON_NAME = "common_name";
        private const string ORGANISATIONAL_UNIT = "cert_org_unit";
        private const string ORGANISATION = "cert_corp_company";
        private const string CITY = "locality";
        private const string STATE = "state";
        private const string COUNTRY = "country";
        private const string SAN_IPADDRESS = "san_ipAddress";
        private const string SAN_DNSNAME = "dnsName";
        private const string SAN_DNSNAME_CUSTOM = "custom_encode_dnsName";

        /// <summary>
        /// Its value is taken from the SANs even when the policy does not mark it mandatory. If it
        /// cannot be filled, it is left out without raising an error.
        /// </summary>
        private const string SAN_DNSNAME_CUSTOM_MULTI =
            "custom_encode_dnsName_multi";


        /// <summary>
        /// Policy-service client, created once by InititateWebServiceConnector and reused by every
        /// later enrollment in the process.
        /// </summary>
        private static policy policyService = null;

        /// <summary>
        /// Overwritten by each GetPolicyDetails call and read immediately afterwards by
        /// EnrollCertificate to build the parser.
        /// </summary>
        private static requestPoliciesResponse requestPoliciesResponse = null;

        /// <summary>
        /// Token-service client, created once alongside policyService and reused in the same way.
        /// </summary>
        private static SecurityTokenService securityTokenService = null;
        /// <summary>
        /// Set from the request at the start of each enrollment but read only when a client is
        /// created. Because the clients are cached, the certificate chosen on the first successful
        /// creation stays in use for later requests, whatever subject name they carry.
        /// </summary>
        private static string raCertificateSubjectName;

        /// <summary>
        /// Replaced with a fresh list by GetTheNameValuePairsToBePassed on each enrollment, then
        /// copied into the request array.
        /// </summary>
        private static List<NameValueType> nameValueTypeList =
            new List<NameValueType>();

        private static Dictionary<string, string> inputValues =
            new Dictionary<string, string>();

        /// <summary>
        /// Set by Enroll before anything else runs, because GetParamValue reads its extended
        /// parameters rather than taking them as an argument.
        /// </summary>
        private CertificateEnrollData certificateEnrollData;
        private const string ProviderName = "Symantec";
        private const string ClientCertificate = "ClientCertificate";
        /// <summary>
        /// Keys into CertificateEnrollData.ExtendedParams; the two advertised in ExtendedParameters
        /// are the two that EnrollCertificate requires.
        /// </summary>
        private const string RACertificateSubjectName = "RACertificateSubjectName";
        private const string PolicyServiceEndpoint = "PolicyServiceEndpoint";
        private const string EnrollmentServiceEndpoint = "EnrollmentServiceEndpoint";
        private const string CommonName = "CommonName";
        private const string SubjectAltNameDNS = "SubjectAltNameDNS";
        internal const string SubjectAltNameIP = "SubjectAltNameIP";
        private const string CertificateProfileOid = "CertificateProfileOid";
        private const string SeatId = "SeatId";

        public SymantecEnroll()
        {
        }

        /// <summary>
        /// Must be called before Enroll, because Logger stays null until this runs.
        /// </summary>
        public void Initialize(ILog logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Tells callers which extended parameters this provider needs, both as strings. A new list
        /// is built on every read, so callers cannot change the advertised set.
        /// </summary>
        public List<PkiExtendedParamters> ExtendedParameters
        {
            get
            {
                return new List<PkiExtendedParamters>
                {
                    new PkiExtendedParamters
                    {
                        Name=RACertificateSubjectName,PkiParamterDataType=PkiParamDataType.String
                    },
                       new PkiExtendedParamters
                    {
                        Name=CertificateProfileOid,PkiParamterDataType=PkiParamDataType.String
                    }
                };
            }
        }
        public AuthenticationType PKIAuthenticationType
        {
            get
            {
                return AuthenticationType.ClientCertificate;
            }
        }

        public string PkiProviderName
        {
            get
            {
                return ProviderName;
            }
        }
        /// <summary>
        /// False, so the caller has to supply the CSR in CsrString; this provider only forwards it.
        /// </summary>
        public bool CanGenerateCsr
        {
            get { return false; }
        }
        /// <summary>
        /// Entry point. It rejects a null request, stores the request for GetParamValue, and wraps
        /// the token returned by EnrollCertificate in a result. Every failure below surfaces as an
        /// exception, so a result is returned only with the Enrolled status.
        /// </summary>
        public CertificateEnrollResult Enroll(CertificateEnrollData certData)
        {
            if (certData == null)
            {
                Logger.Error("Certificate Enrollment request to Symantec PKI failed due to invalid/missing params");
                throw new ParametersNotAvalibleException("Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing params");
            }

            // Must come before EnrollCertificate, whose GetParamValue calls read this field.
            certificateEnrollData = certData;
            var enrollmentResult = new CertificateEnrollResult(certData.ClientRequestId);
            var signedcertString = EnrollCertificate(certData);

            enrollmentResult.PkiProviderName = ProviderName;
            enrollmentResult.Status = EnrollmentStatus.Enrolled;
            enrollmentResult.SignedCertString = signedcertString;
            Logger.Debug("Symantec - Enrollment Success for Request - " + certData.ClientRequestId);

            return enrollmentResult;
        }

        /// <summary>
        /// Runs the whole exchange: it validates the required parameters, connects, fetches the
        /// profile, builds the name-value pairs, sends the issue request and returns the first
        /// token string from the response.
        /// </summary>
        private string EnrollCertificate(CertificateEnrollData certData)
        {
            // Both GetParamValue calls throw on a missing or empty value, so the profile OID is
            // never empty after this point. The RA subject name must be set before
            // InititateWebServiceConnector, which uses it if it has to create the clients.
            string certificateProfileOid = GetParamValue(CertificateProfileOid);
            var passedInValues = certData.ExtendedParams;
            string csrString = certData.CsrString;
            raCertificateSubjectName = GetParamValue(RACertificateSubjectName);

            string tokenValue = string.Empty;

            // Connecting must precede GetPolicyDetails, which calls the static policyService.
            InititateWebServiceConnector();
            GetPolicyDetails(certificateProfileOid);

            SymantecPolicyResponseParser symantecPolicyResponseParser= new SymantecPolicyResponseParser(requestPoliciesResponse);
            // The key size is only written to the debug log; the request does not send it.
            int keySize = symantecPolicyResponseParser.GetKeySize();
            Logger.Debug("The key size in the certificate profile is " + keySize);
            symantecPolicyResponseParser.GetKeyGenAlgorithmFromPolicy();
            // Keys are policy attribute names and values are the policy's mandatory flags, where
            // null is possible and counts as not mandatory below.
            Dictionary<string, bool?> paramList = symantecPolicyResponseParser.GetNameValuePairFromPolicy();

            // Without extended parameters the enrollment stops here, before the name-value list is
            // rebuilt.
            if (passedInValues != null)
            {
            GetTheNameValuePairsToBePassed(paramList, certData);
            }
            else
            {
                Logger.Error("Parameters to be passed in enrollment request not found.");
                throw new ParametersNotAvalibleException();
            }

            RequestSecurityTokenType requestSecurityTokenType = new RequestSecurityTokenType();
            RequestVSSecurityTokenEnrollmentType requestVSSecurityTokenEnrollmentType =
                new RequestVSSecurityTokenEnrollmentType();

            // A fresh GUID per request, separate from the one used for the policy fetch.
            requestVSSecurityTokenEnrollmentType.clientTransactionID = Guid.NewGuid().ToString();
            requestVSSecurityTokenEnrollmentType.certificateProfileID = certificateProfileOid;
            requestVSSecurityTokenEnrollmentType.requestType =
                RequestTypeEnum.httpdocsoasisopenorgwssxwstrust200512Issue;
            requestVSSecurityTokenEnrollmentType.version = REQUESTVERSION;
            requestVSSecurityTokenEnrollmentType.tokenType =
                TokenType.httpdocsoasisopenorgwss200401oasis200401wssx509tokenprofile10PKCS7;

            var binarySecurityTokenType = new BinarySecurityTokenType();
            binarySecurityTokenType.ValueType = PKCS10_Request;
            binarySecurityTokenType.EncodingType = BASE64BINARYFORMAT;
            // An empty CSR leaves the token Value unset rather than sending an empty string.
            if (!string.IsNullOrEmpty(csrString))
            {
                binarySecurityTokenType.Value = csrString;
            }

            requestVSSecurityTokenEnrollmentType.binarySecurityToken = new[] {binarySecurityTokenType};
            // Sends the list that GetTheNameValuePairsToBePassed just built for this request.
            requestVSSecurityTokenEnrollmentType.nameValuePair = nameValueTypeList.ToArray();
            requestSecurityTokenType.Item = requestVSSecurityTokenEnrollmentType;
            try
            {
                var requestSecurityToken = new RequestSecurityToken
                {
                    RequestSecurityToken1 = requestSecurityTokenType
                };
                // Unwraps response, issue result and the VS security token items in one chain. The
                // requested token type is PKCS7, and the method returns the first item's string
                // value unchanged.
                var data = securityTokenService.RequestSecurityToken(requestSecurityToken).RequestSecurityTokenResponse.Item.requestedVSSecurityToken.Items;
                tokenValue = ((AttributedString)data[0]).Value;
            }
            catch (FaultException e)
            {
                Logger.Error("Certificate Enrollment request to symantec PKI failed, Exception = " + e.ToString());
                // SOAP faults become CertificateEnrollFaultException with the fault kept as the
                // inner exception. Other exceptions pass through unwrapped.
                throw new CertificateEnrollFaultException("Certificate Enrollment request to symantec PKI failed", e);
            }
            catch (TimeoutException e)
            {
                Logger.Error("The certificate enrollment request timed out, Exception = " + e.ToString());
                // The flag passed here is true, while the timeout raised from GetPolicyDetails
                // passes false, so the two timeouts can be told apart.
                throw new RequestTimedOutException(true, "The certificate enrollment request timed out", e);
            }
            return tokenValue;
        }
        /// <summary>
        ///     Fetches the enrollment credetials passed in the enrollment request
        /// </summary>
        private string GetParamValue(string paramKey)
        {
            // TryGetValue sets the out value to null when the key is absent, so the IsNullOrEmpty
            // check treats an absent key and an empty value alike and throws
            // ParametersNotAvalibleException for both.
            var paramvalue = "";

            certificateEnrollData.ExtendedParams.TryGetValue(paramKey, out paramvalue);

            if (string.IsNullOrEmpty(paramvalue))
            {
                Logger.Error("Certificate Enrollment request to Opentrust PKI failed due to invalid/missing param = " +
                             paramKey);
                throw new ParametersNotAvalibleException(
                    "Certificate Enrollment request to Opentrust PKI failed due to invalid message request due to invalid/missing param = " +
                    paramKey);
            }
            return paramvalue;
        }

        private void GetTheNameValuePairsToBePassed(Dictionary<string, bool?> nameValuePairs, CertificateEnrollData certEnrollData)
        {

            var pkiCsrParameters = certEnrollData.PkiCsrParameters;

            if (pkiCsrParameters == null)
            {
                Logger.Error("Certificate Enrollment request to Symantec PKI failed due to invalid/missing params");
                throw new ParametersNotAvalibleException("Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing params");
            }
            
            // Replaced rather than cleared, so values from an earlier enrollment are never carried
            // into this one.
            nameValueTypeList = new List<NameValueType>();

            foreach (var nameValuePair in nameValuePairs)
            {
                var nameValue = new NameValueType();

                // The flag is a nullable bool, so null and false both skip the attribute. The
                // multi-DNS key is the only one handled regardless of its flag.
                if (nameValuePair.Value == true || nameValuePair.Key == SAN_DNSNAME_CUSTOM_MULTI)
                {
                    switch (nameValuePair.Key)
                    {
                        // Both the seat ID and the common name take the CSR's CommonName value,
                        // each under its own attribute name.
                        case SEAT_ID:
                        case COMMON_NAME:
                            if (!string.IsNullOrEmpty(pkiCsrParameters.CommonName))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value = pkiCsrParameters.CommonName;
                                nameValueTypeList.Add(nameValue);
                            }
                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        case ORGANISATION:
                            if (!string.IsNullOrEmpty(pkiCsrParameters.Organization))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value = pkiCsrParameters.Organization;
                                nameValueTypeList.Add(nameValue);
                            }

                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        case ORGANISATIONAL_UNIT:
                            if (!string.IsNullOrEmpty(pkiCsrParameters.OrganizationUnit))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value = pkiCsrParameters.OrganizationUnit;
                                nameValueTypeList.Add(nameValue);
                            }
                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        case STATE:
                            if (!string.IsNullOrEmpty(pkiCsrParameters.State))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value = pkiCsrParameters.State;
                                nameValueTypeList.Add(nameValue);
                            }
                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        case CITY:
                            if (!string.IsNullOrEmpty(pkiCsrParameters.City))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value = pkiCsrParameters.City;
                                nameValueTypeList.Add(nameValue);
                            }
                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        case COUNTRY:
                            if (!string.IsNullOrEmpty(pkiCsrParameters.Country))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value = pkiCsrParameters.Country;
                                nameValueTypeList.Add(nameValue);
                            }
                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        // Sends only the first SAN that does not parse as an IP address.
                        // GetDnsNameFromSAN is called once for the check and again for the value.
                        case SAN_DNSNAME:
                            if (!string.IsNullOrEmpty(GetDnsNameFromSAN(certEnrollData.SubjectAlternativeNames)))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value =
                                    GetDnsNameFromSAN(certEnrollData.SubjectAlternativeNames);
                                nameValueTypeList.Add(nameValue);
                            }
                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        // Sends only the first SAN that parses as an IP address.
                        case SAN_IPADDRESS:
                            if (!string.IsNullOrEmpty(GetIpAddressFromSAN(certEnrollData.SubjectAlternativeNames)))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value =
                                    GetIpAddressFromSAN(certEnrollData.SubjectAlternativeNames);
                                nameValueTypeList.Add(nameValue);
                            }
                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        case SAN_DNSNAME_CUSTOM:
                            if (!string.IsNullOrEmpty(GetIpAddressFromSAN(certEnrollData.SubjectAlternativeNames)))
                            {
                                nameValue.name = nameValuePair.Key;
                                nameValue.value =
                                    GetIpAddressFromSAN(certEnrollData.SubjectAlternativeNames);
                                nameValueTypeList.Add(nameValue);
                            }
                            else
                            {
                                Logger.Error(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid/missing param = " +
                                    nameValuePair.Key);
                                throw new ParametersNotAvalibleException(
                                    "Certificate Enrollment request to Symantec PKI failed due to invalid message request due to invalid/missing param = " +
                                    nameValuePair.Key);
                            }
                            break;
                        // Sends every non-IP SAN joined with commas, for example
                        // "a.example,b.example". Unlike the other cases, an empty result adds
                        // nothing and does not throw.
                        case SAN_DNSNAME_CUSTOM_MULTI:
                            if (!string.IsNullOrEmpty(
                                    GetDnsNamesFromSAN(certEnrollData.SubjectAlternativeNames)))
                            {
                                nameValue.name = nameValuePair.Key;

                                nameValue.value =
                                    GetDnsNamesFromSAN(
                                        certEnrollData.SubjectAlternativeNames);
                                nameValueTypeList.Add(nameValue);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the policy service for the profile whose OID is given and stores the reply in the
        /// static requestPoliciesResponse for the parser. Each failure is mapped to its own
        /// exception type.
        /// </summary>
        private void GetPolicyDetails(string certificateProfileOid)
        {
            var getPolicies = new getPolicies();
            getPolicies.version = REQUESTVERSION;
            getPolicies.clientTransactionID = Guid.NewGuid().ToString();
            var requestFilter = new RequestFilter();
            // The filter is sent in either case; it restricts the request to one policy ID only
            // when an OID is present.
            if (!string.IsNullOrEmpty(certificateProfileOid))
            {
                requestFilter.policyIDs = new[] { certificateProfileOid };
            }
            getPolicies.requestFilter = requestFilter;
            var requestPolicies = new requestPoliciesRequest(getPolicies);

            try
            {
                Logger.Debug("Requesting certificate profile details from Symantec, request version = " + getPolicies.version + ", Certificate Profile OID = " + certificateProfileOid);

                requestPoliciesResponse = policyService.requestPolicies(requestPolicies);

            }
            catch(System.ServiceModel.Security.SecurityNegotiationException e)
            {
                // Failure to negotiate the secured channel becomes WebServiceConnectionException.
                Logger.Error("This exception might occur when network service does not have access to the RA Certificate private key, Exception = " + e.ToString());
                throw new WebServiceConnectionException("Failure while connecting to Symantec PKI", e);
            }
            catch (TimeoutException e)
            {
                // Timeouts become RequestTimedOutException with false as the flag, unlike the
                // enrollment call.
                Logger.Error("The certificate profile request timed out, Exception = " + e.ToString());
                throw new RequestTimedOutException(false, "The certificate profile request timed out", e);
            }
            catch (Exception e)
            {
                // Every other failure becomes PolicyFetchException. This clause comes after the
                // more specific ones, so those keep their own mapping.
                Logger.Error("Failure in fetching the certificate profile details from Symantec PKI" + e.ToString());
                throw new PolicyFetchException(
                    "Failure in fetching the certificate profile details from Symantec PKI", e);
            }
        }

        /// <summary>
        /// Creates the static policy and token-service clients the first time they are needed; once
        /// a field is set, that client is kept. Each client uses Transport security over basic HTTP
        /// with a client certificate found by subject name in the LocalMachine personal store.
        /// </summary>
        private void InititateWebServiceConnector()
        {
            // Reads the system.serviceModel/client section from the configuration file of the
            // executing assembly, not the host process, to find the two endpoint addresses by
            // name.
            var section =
                (ClientSection)
                    ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location)
                        .GetSection("system.serviceModel/client");
            var endpoints = section.Endpoints;
            var endPointAddress = string.Empty;
            var servicetokenaddress = string.Empty;

            if (policyService == null)
            {
                var binding4getPoliciesService = new BasicHttpBinding();
                binding4getPoliciesService.Name = "requestPoliciesServiceSOAP";
                binding4getPoliciesService.Security.Mode = BasicHttpSecurityMode.Transport;
                binding4getPoliciesService.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;

                // Looks up both endpoint addresses by name. This loop runs only while the policy
                // client is unset, so servicetokenaddress is filled only in that pass.
                foreach (System.ServiceModel.Configuration.ChannelEndpointElement endpoint in endpoints)
                {
                    if (endpoint.Name == "requestPoliciesServiceSOAP")
                        endPointAddress = endpoint.Address.ToString();
                    else if (endpoint.Name == "veriSignCertServiceSOAP")
                        servicetokenaddress = endpoint.Address.ToString();
                }

                var endPointAddressPolicyService = new EndpointAddress(endPointAddress);

                try
                {
                    var policyServiceClient = new policyClient(binding4getPoliciesService, endPointAddressPolicyService);
                    // Selects the RA certificate by subject name. Failing to find it, or any other
                    // construction error, becomes WebServiceConnectionInitException.
                    policyServiceClient.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, raCertificateSubjectName);
                    policyService = policyServiceClient;
                }

                catch (Exception e)
                {
                    Logger.Error("Failure in Symantec PKI connection initialization, This may be due to failure in locating the RA certificate in the Windows certificate store, Exception = " + e.ToString());
                    throw new WebServiceConnectionInitException("Failure in Symantec PKI connection initialization", e);
                }


            }
            // Built with the same security settings and the same RA certificate as the policy
            // client, against the veriSignCertServiceSOAP address.
            if (securityTokenService == null)
            {
                var binding4SecurityTokenService = new BasicHttpBinding();
                binding4SecurityTokenService.Name = "veriSignCertIssuingServiceSOAP";
                binding4SecurityTokenService.Security.Mode = BasicHttpSecurityMode.Transport;
                binding4SecurityTokenService.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;

                var endPointAddressSecurityService = new EndpointAddress(servicetokenaddress);

                try
                {
                    var securityTokenServiceClient = new SecurityTokenServiceClient(binding4SecurityTokenService,
                        endPointAddressSecurityService);

                    securityTokenServiceClient.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, raCertificateSubjectName);
                
                    securityTokenService = securityTokenServiceClient;
                }
                catch (Exception e)
                {
                    Logger.Error("Failure in Symantec PKI connection initialization, This may be due to failure in locating the RA certificate in the Windows certificate store, Exception = " + e.ToString());
                    throw new WebServiceConnectionInitException("Failure in Symantec PKI connection initialization", e);
                }

            }
        }

        /// <summary>
        /// Returns the first SAN name that parses as an IP address, or an empty string for a null
        /// list, an empty list or no match.
        /// </summary>
        private string GetIpAddressFromSAN(List<SubjectAlternativeName> subjectAlternativeNameList)
        {
            var ipAddress = string.Empty;
            if (subjectAlternativeNameList == null || subjectAlternativeNameList.Count < 1)
            {
                return ipAddress;
            }
            foreach (var subjectAlternativeName in subjectAlternativeNameList)
            {
                if (IsAnIPAddress(subjectAlternativeName.Name))
                {
                    ipAddress = subjectAlternativeName.Name;
                    break;
                }
            }
            return ipAddress;
        }
        /// <summary>
        /// Returns the first SAN name that does not parse as an IP address, or an empty string when
        /// the list is null or empty or holds only addresses. A null or empty name counts as
        /// non-IP, so if one comes first it is returned and the caller treats the DNS name as
        /// missing.
        /// </summary>
        private string GetDnsNameFromSAN(List<SubjectAlternativeName> subjectAlternativeNameList)
        {
            string dnsName = string.Empty;
            if (subjectAlternativeNameList == null || subjectAlternativeNameList.Count < 1)
            {
                return dnsName;
            }
            foreach (var subjectAlternativeName in subjectAlternativeNameList)
            {
                if (IsAnIPAddress(subjectAlternativeName.Name))
                {
                    continue;
                }
                else
                {
                    dnsName = subjectAlternativeName.Name;
                    break;
                }
            }
            return dnsName;
        }
        private string GetDnsNamesFromSAN(List<SubjectAlternativeName> subjectAlternativeNameList)
        {
            string dnsNames = string.Empty;
            if (subjectAlternativeNameList == null || subjectAlternativeNameList.Count < 1)
            {
                return dnsNames;
            }
            foreach (var subjectAlternativeName in subjectAlternativeNameList)
            {
                if (IsAnIPAddress(subjectAlternativeName.Name))
                {
                    continue;
                }
                else
                {
                    // The first name starts the string and each later one is appended after a
                    // comma, so the result has no leading or trailing separator.
                    dnsNames = dnsNames.Equals(string.Empty) ? subjectAlternativeName.Name : (dnsNames + "," + subjectAlternativeName.Name);
                }
            }
            return dnsNames;
        }
        /// <summary>
        /// Uses IPAddress.TryParse, so both IPv4 and IPv6 text count as addresses, and empty or
        /// null input is rejected before parsing.
        /// </summary>
        public static bool IsAnIPAddress(string inputValue)
        {
            IPAddress ipAddress = null;
            return !string.IsNullOrEmpty(inputValue) && IPAddress.TryParse(inputValue, out ipAddress);
        }
    };
}

namespace IXVEVO.OBRANO.VS_WSTEP
{
    /// <summary>
    /// XML-serializable WS-Trust RequestSecurityTokenResponse. EnrollCertificate reads its Item to
    /// reach the requested VS security token. Each property setter raises PropertyChanged with the
    /// property's name.
    /// </summary>
    [Serializable]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1064.2")]
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/")]
    public class RequestSecurityTokenResponseType : global::System.ComponentModel.INotifyPropertyChanged
    {
        private RequestVSSecurityTokenResponseEnrollmentType itemField;

        private global::System.Xml.XmlElement[] anyField;

        private string contextField;

        private global::System.Xml.XmlAttribute[] anyAttrField;

        /// <summary>
        /// Maps the RequestVSSecurityTokenResponse element in the enrollment namespace. It is the
        /// first child element, which is where the enrollment result is read from.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("RequestVSSecurityTokenResponse",
            Namespace = "http://schemas.verisign.com/pkiservices/2009/07/enrollment", Order = 0)]
        public RequestVSSecurityTokenResponseEnrollmentType Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
                this.RaisePropertyChanged("Item");
            }
        }

        /// <summary>
        /// Collects any further child elements after Item, so unknown content still deserializes.
        /// </summary>
        [global::System.Xml.Serialization.XmlAnyElementAttribute(Order = 1)]
        public global::System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
                this.RaisePropertyChanged("Any");
            }
        }

        [global::System.Xml.Serialization.XmlAttributeAttribute(DataType = "anyURI")]
        public string Context
        {
            get
            {
                return this.contextField;
            }
            set
            {
                this.contextField = value;
                this.RaisePropertyChanged("Context");
            }
        }

        /// <summary>
        /// Collects any attributes not mapped to a property, such as those outside the Context
        /// attribute.
        /// </summary>
        [global::System.Xml.Serialization.XmlAnyAttributeAttribute]
        public global::System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return this.anyAttrField;
            }
            set
            {
                this.anyAttrField = value;
                this.RaisePropertyChanged("AnyAttr");
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            var propertyChanged =
                this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this,
                    new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
