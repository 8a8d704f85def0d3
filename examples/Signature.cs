/*
 * Two commands: one checks a file against a detached DER signature and prints the result with the
 * M4D signer, and the other compares two M4D records given as comma-separated fields.
 */
using System;
using System.IO;
using Talneren.SignatureVerification;

/// <summary>
/// verify-signature &lt;file&gt; &lt;detached DER signature&gt;; m4d-compare &lt;INNLE,INNIE,SNILS,OGRN&gt; &lt;INNLE,INNIE,SNILS,OGRN&gt;
/// </summary>
static class SignatureExample
{
    public static int Verify(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: verify-signature <file> <signature.der>");
            return 1;
        }
        ISignedFile signedFile = new SignedFileByDER(File.ReadAllBytes(args[0]), File.ReadAllBytes(args[1]));
        var result = signedFile.Verify();
        Console.WriteLine("success: " + result.Success);
        Console.WriteLine("error: " + result.ErrorMessage);
        // The certificate may be null, in which case the line ends empty.
        Console.WriteLine("certificate: " + result.Certificate?.Subject);
        Console.WriteLine("signer (M4D): " + signedFile.VerifyM4D());
        // Exit code 2 marks a failed verification and keeps it apart from usage error 1.
        return result.Success ? 0 : 2;
    }

    public static int CompareM4D(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: m4d-compare <INNLE,INNIE,SNILS,OGRN> <INNLE,INNIE,SNILS,OGRN>");
            return 1;
        }
        Console.WriteLine(Parse(args[0]).Compare(Parse(args[1])) ? "equal" : "different");
        return 0;
    }

    static M4DSignVerificationDto Parse(string record)
    {
        // Fields are read in the order INNLE, INNIE, SNILS, OGRN; fewer than four throws
        // IndexOutOfRangeException, and any extra fields are ignored.
        var f = record.Split(',');
        return new M4DSignVerificationDto { INNLE = f[0], INNIE = f[1], SNILS = f[2], OGRN = f[3] };
    }
}
