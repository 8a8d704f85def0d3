namespace Talneren.SignatureVerification
{
    /// <summary>
    /// Pairs a file with its signature; Verify returns the outcome as a VerificationResult.
    /// </summary>
    public interface ISignedFile
    {

        byte[] File { get; }

        byte[] Signature { get; }

        /// <summary>
        /// Получение результата верификации
        /// </summary>
        VerificationResult Verify();

        /// <summary>
        /// Получение информации о сертификате
        /// </summary>
        string VerifyM4D();
    }
}
