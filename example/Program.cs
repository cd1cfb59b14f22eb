/*
 * Enrolls one CSR from the command line: the first argument is the CSR file, and each later
 * argument is split at its first '=' into a name and a value, so values may contain '=', while
 * arguments with no '=' are dropped. Each extended parameter the provider lists gets the value
 * given under its name, or null. Every san argument adds one alternative name. The status and the
 * signed certificate go to standard output with exit code 0.
 */
using System;
using System.IO;
using System.Linq;
using IXVEVO.OBRANO.Contract;
using log4net;
using log4net.Config;

namespace IXVEVO.OBRANO.Example
{
    /// <summary>
    /// Does the host's part: enrolls a CSR file through SymantecEnroll.
    /// Usage: Example.exe CSR_FILE RACertificateSubjectName=NAME CertificateProfileOid=OID
    /// [CommonName=..] [Organization=..] [OrganizationUnit=..] [City=..] [State=..] [Country=..] [san=NAME]...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            var values = args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2).ToList();
            // The first argument with the name wins, and a name not given yields null.
            string Value(string name) => values.Where(pair => pair[0] == name).Select(pair => pair[1]).FirstOrDefault();

            var provider = new SymantecEnroll();
            provider.Initialize(LogManager.GetLogger(typeof(Program)));
            var certData = new CertificateEnrollData
            {
                ClientRequestId = Guid.NewGuid().ToString(),
                ExtendedParams = provider.ExtendedParameters.ToDictionary(parameter => parameter.Name, parameter => Value(parameter.Name)),
                CsrString = File.ReadAllText(args[0]),
                PkiCsrParameters = new PkiCsrParameters
                {
                    CommonName = Value("CommonName"),
                    Organization = Value("Organization"),
                    OrganizationUnit = Value("OrganizationUnit"),
                    City = Value("City"),
                    State = Value("State"),
                    Country = Value("Country")
                },
                SubjectAlternativeNames = values.Where(pair => pair[0] == "san")
                    .Select(pair => new SubjectAlternativeName { Name = pair[1] }).ToList()
            };
            // The filter compares namespaces, so any of the contract exception types is printed
            // with exit code 1. Other exceptions propagate, as does a failure reading args[0] or
            // the CSR file above.
            try
            {
                var result = provider.Enroll(certData);
                Console.WriteLine(result.Status);
                Console.WriteLine(result.SignedCertString);
                return 0;
            }
            catch (Exception e) when (e.GetType().Namespace == typeof(Contract.Exception.PolicyFetchException).Namespace)
            {
                Console.Error.WriteLine(e.Message + (e.InnerException == null ? "" : ": " + e.InnerException.Message));
                return 1;
            }
        }
    }
}
