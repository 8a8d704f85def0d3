/*
 * Runs sshsft.dll from the test output folder as a separate dotnet process, driven only by an
 * appSettings config file written next to it. Run writes that file, starts the process, captures
 * standard output and waits up to a minute for the exit code. Log then reads the day's log file
 * from the chosen folder. The tests cover an upload-then-download round trip, debug logging
 * switched on and off, password masking, a missing remote file and a wrong password.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// Runs the built sshsft program against the local SFTP server named by SFTP_TEST_USER and
/// SFTP_TEST_PASSWORD (set by .ci/run; see README, Settings).
/// </summary>
public class SftpTests
{
    /// <summary>
    /// A missing or empty variable fails the test with a pointer to how the CI starts sshd.
    /// </summary>
    private static string Setting(string name)
    {
        string value = Environment.GetEnvironmentVariable(name);
        Assert.False(string.IsNullOrEmpty(value), name + " is not set: start the local sshd as .ci/run does");
        return value;
    }

    /// <summary>
    /// Writes the settings to sshsft.dll.config beside the program copied into the test output,
    /// runs it and returns what it printed and its exit code. The log goes to the folder logDir.
    /// </summary>
    private static (string Output, int ExitCode) Run(string logDir, string debug, string password, string direction, string lpath, string rfile)
    {
        Directory.CreateDirectory(logDir);
        string program = Path.Combine(AppContext.BaseDirectory, "sshsft.dll");
        XElement settings = new XElement("appSettings");
        // The log path carries a trailing separator. Log looks for the log file directly inside
        // logDir.
        foreach (string[] pair in new[] {
            new[] { "dbugpath", logDir + Path.DirectorySeparatorChar }, new[] { "Debug", debug },
            new[] { "HostName", "127.0.0.1" }, new[] { "UserName", Setting("SFTP_TEST_USER") },
            new[] { "PassWord", password }, new[] { "Direction", direction },
            new[] { "lpath", lpath }, new[] { "rfile", rfile } })
        {
            settings.Add(new XElement("add", new XAttribute("key", pair[0]), new XAttribute("value", pair[1])));
        }
        // Every run overwrites the same sshsft.dll.config, so nothing from an earlier run's
        // settings survives.
        new XDocument(new XElement("configuration", settings)).Save(program + ".config");
        // The program path is quoted so that a base directory containing spaces stays one
        // argument.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + program + "\"") { RedirectStandardOutput = true };
        using (Process process = Process.Start(start))
        {
            // Output is read to the end before waiting, so a full pipe cannot stall the child
            // while the test waits.
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "sshsft did not finish");
            return (output, process.ExitCode);
        }
    }

    private static string Log(string logDir)
    {
        // Custom format "yMMdd" gives the year modulo 100 with no leading zero, followed by a
        // two-digit month and day.
        return File.ReadAllText(Path.Combine(logDir, "SFTP" + DateTime.Now.ToString("yMMdd") + ".txt"));
    }

    [Fact]
    public void UploadsThenDownloadsWithDebugLogOnlyWhenAsked()
    {
        string password = Setting("SFTP_TEST_PASSWORD");
        string dir = Directory.CreateTempSubdirectory("sshsft").FullName;
        string local = Path.Combine(dir, "up.txt");
        // A fresh remote name keeps runs apart. Putting it in the payload also proves the download
        // fetched this exact file.
        string remote = "sshsft-" + Guid.NewGuid() + ".txt";
        File.WriteAllText(local, "payload " + remote);

        // A successful transfer prints nothing and exits with 0.
        Assert.Equal(("", 0), Run(Path.Combine(dir, "uplog"), "yes", password, "to", local, remote));
        string log = Log(Path.Combine(dir, "uplog"));
        Assert.Contains("Starting SFTP File transfer", log);
        Assert.Contains("Password: ********", log);
        Assert.DoesNotContain(password, log);
        Assert.Contains("direction: to", log);
        Assert.Contains("file upload completed", log);

        string back = Path.Combine(dir, "down.txt");
        // The download targets a new local file with Debug off, so comparing contents checks the
        // round trip.
        Assert.Equal(("", 0), Run(Path.Combine(dir, "downlog"), "no", password, "from", back, remote));
        Assert.Equal("payload " + remote, File.ReadAllText(back));
        log = Log(Path.Combine(dir, "downlog"));
        Assert.Contains("direction: from", log);
        Assert.Equal(2, log.Split("Log Entry").Length); // the direction line only
    }

    [Fact]
    public void FailedDownloadExitsNonZeroAndLeavesTheLocalFileAsItWas()
    {
        string dir = Directory.CreateTempSubdirectory("sshsft").FullName;
        string local = Path.Combine(dir, "keep.txt");
        File.WriteAllText(local, "kept");

        // The remote name is random, so the download must fail. keep.txt already holds "kept".
        var (output, exitCode) = Run(dir, "no", Setting("SFTP_TEST_PASSWORD"), "from", local, "missing-" + Guid.NewGuid() + ".txt");

        Assert.NotEqual("", output);
        Assert.NotEqual(0, exitCode);
        Assert.Equal("kept", File.ReadAllText(local));
    }

    [Fact]
    public void WrongPasswordPrintsTheErrorAndTransfersNothing()
    {
        // Called only so that a missing variable fails early; the password itself is deliberately
        // wrong here.
        Setting("SFTP_TEST_PASSWORD");
        string dir = Directory.CreateTempSubdirectory("sshsft").FullName;
        string local = Path.Combine(dir, "down.txt");

        var (output, exitCode) = Run(dir, "yes", "wrong-password", "from", local, ".profile");

        Assert.Contains("Permission denied", output);
        Assert.NotEqual(0, exitCode);
        Assert.False(File.Exists(local));
        string log = Log(dir);
        Assert.Contains("Permission denied", log);
        Assert.DoesNotContain("wrong-password", log);
        // No direction line means the run stopped at login, before the transfer was logged.
        Assert.DoesNotContain("direction:", log);
    }
}
