/*
 * Signs Content with a fresh self-signed RSA certificate and checks how SignedFileByDER reports
 * intact, altered and garbage signatures. A further test runs the Examples verify-signature
 * command in a child process. The last test checks equality of M4DSignVerificationDto records.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Talneren.SignatureVerification;
using Xunit;

public class SignatureTests
{
    static readonly byte[] Content = Encoding.UTF8.GetBytes("signed content");

    static byte[] Sign(byte[] content) => Sign(content, out _);

    static byte[] Sign(byte[] content, out string certificatePem)
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=Signer, O=Test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The validity window runs from a day before now to a day after, so the certificate is
        // neither expired nor not yet valid.
        using var cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        certificatePem = cert.ExportCertificatePem();
        // Passing true makes the signature detached: the content is not embedded, so a verifier
        // needs the file bytes and the signature separately.
        var cms = new SignedCms(new ContentInfo(content), true);
        cms.ComputeSignature(new CmsSigner(cert));
        return cms.Encode();
    }

    [Theory]
    [InlineData("signed content")]
    [InlineData("other content")]
    public void UntrustedCertificateOrChangedFileFails(string verified)
    {
        // The self-signed certificate of Sign chains to no trusted root, so even the intact
        // signature fails.
        var signed = new SignedFileByDER(Encoding.UTF8.GetBytes(verified), Sign(Content));
        var result = signed.Verify();
        Assert.False(result.Success);
        // The signer's certificate is still read from the signature even though verification
        // fails.
        Assert.Equal("CN=Signer, O=Test", result.Certificate.Subject);
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        // For a failed verification, VerifyM4D returns an empty string here.
        Assert.Equal("", signed.VerifyM4D());
    }

    [Fact]
    public void TrustedSignerVerifiesThroughTheExample()
    {
        // The example runs with the signer's certificate as its only trusted root.
        string dir = Directory.CreateTempSubdirectory("signature").FullName;
        File.WriteAllBytes(Path.Combine(dir, "file.txt"), Content);
        File.WriteAllBytes(Path.Combine(dir, "file.sig"), Sign(Content, out string pem));
        File.WriteAllText(Path.Combine(dir, "root.pem"), pem);
        // ArgumentList passes each path as a single argument without manual quoting.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Examples.dll"), "verify-signature",
            Path.Combine(dir, "file.txt"), Path.Combine(dir, "file.sig") })
        {
            start.ArgumentList.Add(arg);
        }
        // Set only in the child's environment; the test process's own trust settings stay
        // unchanged.
        start.Environment["SSL_CERT_FILE"] = Path.Combine(dir, "root.pem");
        using (Process process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "the example did not finish");
            Assert.Equal(0, process.ExitCode);
            Assert.Contains("signer (M4D): CN=Signer, O=Test", output);
        }
    }

    [Fact]
    public void BrokenSignatureFails()
    {
        // Three arbitrary bytes do not decode as a signature, so no certificate is returned.
        var garbage = new SignedFileByDER(Content, new byte[] { 1, 2, 3 }).Verify();
        Assert.False(garbage.Success);
        Assert.Null(garbage.Certificate);
    }

    [Fact]
    public void M4DRecordsCompareOnAllFourFields()
    {
        var a = new M4DSignVerificationDto { INNLE = "7700000000", INNIE = "", SNILS = "1", OGRN = "2" };
        // Records with the same four values compare equal; changing only OGRN from "2" to "3"
        // makes them unequal.
        Assert.True(a.Compare(new M4DSignVerificationDto { INNLE = "7700000000", INNIE = "", SNILS = "1", OGRN = "2" }));
        Assert.False(a.Compare(new M4DSignVerificationDto { INNLE = "7700000000", INNIE = "", SNILS = "1", OGRN = "3" }));
    }
}
