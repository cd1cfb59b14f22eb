/*
 * Exceptions of the provider contract, each deriving directly from System.Exception. They share
 * this one namespace, which the example's catch filter compares in order to catch all of them at
 * once. Inside this namespace a bare Exception would name the namespace itself, so the base type
 * is written in full every time.
 */
namespace IXVEVO.OBRANO.Contract.Exception
{
    /// <summary>
    /// This is the only type here that can be created with no message and no inner exception.
    /// </summary>
    public class ParametersNotAvalibleException : System.Exception
    {
        public ParametersNotAvalibleException()
        {
        }

        public ParametersNotAvalibleException(string message) : base(message)
        {
        }
    }

    public class CertificateEnrollFaultException : System.Exception
    {
        public CertificateEnrollFaultException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class WebServiceConnectionException : System.Exception
    {
        public WebServiceConnectionException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class WebServiceConnectionInitException : System.Exception
    {
        public WebServiceConnectionInitException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class PolicyFetchException : System.Exception
    {
        public PolicyFetchException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class RequestTimedOutException : System.Exception
    {
        /// <summary>
        /// True when the enrollment request timed out, false when the certificate profile request did.
        /// </summary>
        public RequestTimedOutException(bool isEnrollmentRequest, string message, System.Exception innerException)
            : base(message, innerException)
        {
            IsEnrollmentRequest = isEnrollmentRequest;
        }

        public bool IsEnrollmentRequest { get; private set; }
    }
}
