/*
 * Checks a detached CMS/PKCS#7 signature against file content supplied separately. Both methods
 * decode the same signature again over the same content. Verify returns a VerificationResult
 * holding the success flag, the error text and the first signer's certificate. VerifyM4D returns
 * only that signer's subject distinguished name, or an empty string on any failure.
 */
namespace Talneren.SignatureVerification
{
    using System;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;

    public class SignedFileByDER:ISignedFile
    {
        public byte[] File { get; }

        public byte[] Signature { get; }

        public SignedFileByDER(byte[] file, byte[] signature)
        {
            this.File = file;
            this.Signature = signature;
        }

        /// <summary>
        /// Получение результата верификации
        /// </summary>
        public VerificationResult Verify()
        {
            VerificationResult result = new VerificationResult();
            ContentInfo content = new ContentInfo(this.File);

            try
            {
                // The detached flag makes Decode use File as the signed content instead of content
                // embedded in the signature.
                SignedCms signedCms = new SignedCms(content, true);
                signedCms.Decode(this.Signature);
                SignerInfo signer = signedCms.SignerInfos[0];
                // Set before the checks, so a failed result still carries the signer certificate.
                result.Certificate = signer.Certificate;
                // Passing false also validates the signer certificates, not just the signature
                // value; any failure throws and is caught below.
                signedCms.CheckSignature(false);
                signer.Certificate.Verify();
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Получение информации о сертификате для M4D
        /// </summary>
        public string VerifyM4D()
        {
            ContentInfo content = new ContentInfo(this.File);
            try
            {
                SignedCms signedCms = new SignedCms(content, true);
                signedCms.Decode(this.Signature);
                signedCms.CheckSignature(false);
                return signedCms.SignerInfos[0].Certificate.SubjectName.Name;
            }
            catch (Exception)
            {
                // Decode errors, a missing signer and check failures all end here.
                return "";
            }

        }
    }
}
