/*
 * Reads a Symantec certificate-policy response, held both as the service object and as its XML
 * text. Either constructor fills both forms, by serializing the object or by deserializing the
 * text. Every query looks only at the first policy in the response. It can return the key size,
 * renewal period, key-generation algorithm and a map of attribute names to mandatory flags, which
 * SymantecEnroll uses to choose which name-value pairs to send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using IXVEVO.OBRANO.CertificateEnrollmentPolicy;


namespace IXVEVO.OBRANO
{
    /// <summary>
    /// Class to parse getPoliciesResponse
    /// </summary>
    public class SymantecPolicyResponseParser
    {
        public string PolicyXML { get; set; }

        public getPoliciesResponse GetPoliciesResponse { get; set; }
       

        /// <summary>
        /// Parameterized Constructor using requestPoliciesResponse
        /// </summary>
        public SymantecPolicyResponseParser(requestPoliciesResponse response)
        {
            // The object is kept as given, and its XML text is made by serializing it.
            GetPoliciesResponse = response.getPoliciesResponse;
            PolicyXML = GetPolicyAsString(response);
        }

        /// <summary>
        /// Parameterized Constructor using policy in string format
        /// </summary>
        public SymantecPolicyResponseParser(string policyXML)
        {
            PolicyXML = policyXML;
            // Deserializing the text fills GetPoliciesResponse, so both constructors leave both
            // properties set.
            GetPoliciesResponse = GetPolicyAsObject(policyXML);
        }

        /// <summary>
        /// Method to find the encryption algorithm from policy
        /// </summary>
        public string GetKeyGenAlgorithmFromPolicy()
        {
            // The first policy's private-key attributes name an algorithm only by reference ID.
            // The matching entry in the response's OID list holds the value returned.
            var privateKeyAttributeAlgorithmOIDReference =
                this.GetPoliciesResponse.response.policies[0].attributes.privateKeyAttributes.algorithmOIDReference;
            if (privateKeyAttributeAlgorithmOIDReference == null)
            {
                // Returns null when the policy gives no algorithm reference, and also when no OID
                // entry matches it.
                return null;
            }
            foreach (var algorithm in this.GetPoliciesResponse.oIDs)
            {
                if (algorithm.oIDReferenceID == privateKeyAttributeAlgorithmOIDReference)
                {
                    return algorithm.value;
                }
            }
            return null;
        }

        /// <summary>
        /// Method to create the attribute name and attribute name value pair from a policy
        /// </summary>
        public Dictionary<string, bool?> GetNameValuePairFromPolicy()
        {
            // Merges four sources from the first policy, in order: subject-name attributes,
            // extension items, the seat ID and search-certificate data. Any leading "$" is
            // stripped from the names, so "$common_name" becomes "common_name". For a name already
            // present, the first source wins.
            Dictionary<string, bool?> nameValuepair = new Dictionary<string, bool?>();
            Attributes attributes = this.GetPoliciesResponse.response.policies[0].attributes;
            if (attributes != null)
            {
                if (attributes.subjectNameInfo != null)
                {
                    foreach (subjectNameAttribute subjectNameAttributeValue in attributes.subjectNameInfo.subjectNameAttribute)
                    {
                        foreach (AttributeNameValuePairType subjectNameAttributeValuePair in subjectNameAttributeValue.subjectNameAttributeNameValuePair)
                        {
                            var key = subjectNameAttributeValuePair.attributeNameValue.Value.StartsWith("$")
                                ? subjectNameAttributeValuePair.attributeNameValue.Value.Substring(1)
                                : subjectNameAttributeValuePair.attributeNameValue.Value;
                            // Unlike the later sections, this one adds without checking, so a name
                            // that repeats within the subject-name attributes makes Dictionary.Add
                            // throw an ArgumentException.
                            nameValuepair.Add(key, subjectNameAttributeValuePair.attributeNameValueProperty.mandatory);
                        }

                    }
                }
                if (attributes.extensions != null)
                {
                    foreach (Extension subjectAlternativeNameAttribute in attributes.extensions)
                    {
                        foreach (AttributeNameValuePairType subjectAlternativeNames in subjectAlternativeNameAttribute.extensionSyntax.Items)
                        {
                            var key = subjectAlternativeNames.attributeNameValue.Value.StartsWith("$")
                                ? subjectAlternativeNames.attributeNameValue.Value.Substring(1)
                                : subjectAlternativeNames.attributeNameValue.Value;
                            if (!nameValuepair.ContainsKey(key))
                            {
                                nameValuepair.Add(key,
                                subjectAlternativeNames.attributeNameValueProperty.mandatory);
                            }
                        }
                    }
                }

                if (attributes.seatIdInfo != null)
                {
                    // The seat ID name is used as given; no leading "$" is stripped here.
                    var data = attributes.seatIdInfo.attributeNameValue.Value;
                    if (!nameValuepair.ContainsKey(data))
                    {
                        nameValuepair.Add(attributes.seatIdInfo.attributeNameValue.Value, attributes.seatIdInfo.attributeNameValueProperty.mandatory);
                    }
                }

                // Search-certificate data is read only when the array exists and has at least one
                // element.
                if (attributes.systemInfo != null && attributes.systemInfo.searchCertificateData != null && attributes.systemInfo.searchCertificateData.Count() != 0)
                {
                    foreach (AttributeNameValuePairType SearchCertAttValuePair in attributes.systemInfo.searchCertificateData)
                    {
                        var data = SearchCertAttValuePair.attributeNameValue.Value.StartsWith("$")
                            ? SearchCertAttValuePair.attributeNameValue.Value.Substring(1)
                            : SearchCertAttValuePair.attributeNameValue.Value;
                        if (!nameValuepair.ContainsKey(data))
                        {
                            nameValuepair.Add(data,
                                SearchCertAttValuePair.attributeNameValueProperty.mandatory);
                        }
                    }

                }

            }
            return nameValuepair;
        }

        
        /// <summary>
        /// Method to convert string to getPoliciesResponse
        /// </summary>
        private getPoliciesResponse GetPolicyAsObject(string policyXML)
        {
            // Deserializes the whole string with XmlSerializer; the root element has to match
            // getPoliciesResponse.
            StringReader sr = new StringReader(policyXML);
            XmlSerializer serializer = new XmlSerializer(typeof(IXVEVO.OBRANO.CertificateEnrollmentPolicy.getPoliciesResponse));
            return serializer.Deserialize(sr) as IXVEVO.OBRANO.CertificateEnrollmentPolicy.getPoliciesResponse;
        }
       

        /// <summary>
        /// Method to convert the getPoliciesResponse of a requestPolicesResponse to string
        /// </summary>
        private string GetPolicyAsString(requestPoliciesResponse response)
        {
            // Serializes with the runtime type of the response object, so its XML text is written
            // in full.
            var policyBuilder = new StringWriter();
            var serializer = new XmlSerializer(response.getPoliciesResponse.GetType());
            serializer.Serialize(policyBuilder, response.getPoliciesResponse);
            return policyBuilder.ToString();
        }

       /// <summary>
       /// Method to get the privatekey size
       /// </summary>
        public int GetKeySize()
        {
            // Read from the first policy's private-key attributes; SymantecEnroll only logs this
            // value.
            return GetPoliciesResponse.response.policies[0].attributes.privateKeyAttributes.keysize;
        }
        public UInt64 GetRenewalPeriodDays()
        {
            // Renewal period in days from the first policy's certificate validity settings.
            return GetPoliciesResponse.response.policies[0].attributes.certificateValidity.renewalPeriodDays;
        }
    }
}
