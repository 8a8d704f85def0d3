namespace Talneren.SignatureVerification
{
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Holds the outcome of a signature check: the success flag, the exception message on failure,
    /// and the signer certificate.
    /// </summary>
    public class VerificationResult{

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public X509Certificate2 Certificate { get; set; }
    }
}
