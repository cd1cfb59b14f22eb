// Stand-in for the certificate authority's two SOAP services that SymantecEnroll calls: the policy
// service answers requestPolicies from profiles.xml, the enrollment service issues a certificate for
// a PKCS#10 request, signed by the stand-in CA that stubs/setup.sh makes in stubs/pki. HTTPS on
// localhost, at the port and paths of src/App.config, with a client certificate of that CA required.
// Run from this folder: dotnet run
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Microsoft.AspNetCore.Server.Kestrel.Https;

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace policy = "http://schemas.verisign.com/pkiservices/2009/07/policy";
XNamespace enrollment = "http://schemas.verisign.com/pkiservices/2009/07/enrollment";
XNamespace wsTrust = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/";
XNamespace secext = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

var ca = X509Certificate2.CreateFromPemFile("../pki/ca.crt", "../pki/ca.key");
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(8443, listen => listen.UseHttps(https =>
{
    https.ServerCertificate = X509Certificate2.CreateFromPemFile("../pki/server.crt", "../pki/server.key");
    https.ClientCertificateMode = ClientCertificateMode.RequireCertificate;
    https.ClientCertificateValidation = (certificate, _, _) =>
    {
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(ca);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return chain.Build(certificate);
    };
})));
var app = builder.Build();

app.MapPost("/policy", async (HttpRequest request) =>
{
    var filter = (await ReadBody(request)).Descendants(policy + "oid").Select(oid => oid.Value).ToList();
    var profiles = XDocument.Load("profiles.xml").Root!;
    var oids = profiles.Descendants(policy + "oID").ToDictionary(
        oid => (string)oid.Element(policy + "oIDReferenceID")!, oid => (string)oid.Element(policy + "value")!);
    var policies = profiles.Descendants(policy + "policy").ToList();
    string OidOf(XElement profile) => oids[(string)profile.Element(policy + "policyOIDReference")!];
    var unknown = filter.Except(policies.Select(OidOf)).ToList();
    if (unknown.Count > 0)
    {
        return Fault("No certificate profile with OID " + string.Join(", ", unknown));
    }
    policies.Where(profile => filter.Count > 0 && !filter.Contains(OidOf(profile))).Remove();
    return Envelope(profiles);
});

app.MapPost("/enrollment", async (HttpRequest request) =>
{
    var token = (await ReadBody(request)).Descendants(enrollment + "RequestVSSecurityToken").SingleOrDefault();
    CertificateRequest signingRequest;
    try
    {
        var pem = (string)token!.Element(enrollment + "binarySecurityToken")!;
        var der = Convert.FromBase64String(string.Concat(pem.Split('\n').Where(line => !line.StartsWith("-----"))));
        signingRequest = CertificateRequest.LoadSigningRequest(der, HashAlgorithmName.SHA256);
    }
    catch (Exception e)
    {
        return Fault("Missing or unreadable certificate request: " + e.Message);
    }

    var subject = new X500DistinguishedNameBuilder();
    var names = new List<string>();
    foreach (var pair in token.Elements(enrollment + "nameValuePair"))
    {
        var value = (string)pair.Element(enrollment + "value")!;
        switch ((string?)pair.Element(enrollment + "name"))
        {
            case "common_name": subject.AddCommonName(value); break;
            case "cert_corp_company": subject.AddOrganizationName(value); break;
            case "cert_org_unit": subject.AddOrganizationalUnitName(value); break;
            case "locality": subject.AddLocalityName(value); break;
            case "state": subject.AddStateOrProvinceName(value); break;
            case "country": subject.AddCountryOrRegion(value); break;
            case "dnsName":
            case "san_ipAddress":
            case "custom_encode_dnsName":
            case "custom_encode_dnsName_multi": names.AddRange(value.Split(',')); break;
        }
    }

    var issued = new CertificateRequest(subject.Build(), signingRequest.PublicKey, HashAlgorithmName.SHA256);
    if (names.Count > 0)
    {
        var alternativeNames = new SubjectAlternativeNameBuilder();
        foreach (var name in names.Distinct())
        {
            if (IPAddress.TryParse(name, out var address))
            {
                alternativeNames.AddIpAddress(address);
            }
            else
            {
                alternativeNames.AddDnsName(name);
            }
        }
        issued.CertificateExtensions.Add(alternativeNames.Build());
    }
    using var certificate = issued.Create(ca.SubjectName, X509SignatureGenerator.CreateForRSA(ca.GetRSAPrivateKey()!,
        RSASignaturePadding.Pkcs1), DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1), RandomNumberGenerator.GetBytes(16));
    var pkcs7 = new X509Certificate2Collection(certificate).Export(X509ContentType.Pkcs7)!;
    return Envelope(new XElement(wsTrust + "RequestSecurityTokenResponse",
        new XElement(enrollment + "RequestVSSecurityTokenResponse",
            new XElement(enrollment + "requestedVSSecurityToken",
                new XElement(secext + "BinarySecurityToken",
                    new XAttribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#PKCS7"),
                    new XAttribute("EncodingType", secext.NamespaceName + "#base64binary"),
                    Convert.ToBase64String(pkcs7))))));
});

app.Run();

async Task<XElement> ReadBody(HttpRequest request) =>
    (await XDocument.LoadAsync(request.Body, LoadOptions.None, CancellationToken.None)).Root!.Element(soap + "Body")!;

IResult Envelope(XElement content, int statusCode = 200) =>
    Results.Content(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
        new XElement(soap + "Body", content)).ToString(), "text/xml; charset=utf-8", statusCode: statusCode);

IResult Fault(string message) =>
    Envelope(new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", message)), 500);
