// Stand-in for Tamir.SharpSSH (served by no package registry): only the members sshsft calls,
// handing the transfer on to SSH.NET's SftpClient.
using System.IO;
using Renci.SshNet;

namespace Tamir.SharpSsh
{
    public class Sftp : SshTransferProtocolBase
    {
        private readonly string host;
        private readonly string user;
        private SftpClient client;

        public Sftp(string sftpHost, string user)
        {
            this.host = sftpHost;
            this.user = user;
        }

        public string Password { get; set; }

        public override void Connect()
        {
            client = new SftpClient(host, user, Password);
            client.Connect();
        }

        /// <summary>Uploads the local file to the remote path (relative paths start in the remote home).</summary>
        public override void Put(string fromFilePath, string toFilePath)
        {
            using (FileStream input = File.OpenRead(fromFilePath))
            {
                client.UploadFile(input, toFilePath, true);
            }
        }

        /// <summary>Downloads the remote file to the local path; a local folder keeps the remote name.</summary>
        public override void Get(string fromFilePath, string toFilePath)
        {
            if (Directory.Exists(toFilePath))
            {
                toFilePath = Path.Combine(toFilePath, Path.GetFileName(fromFilePath));
            }
            // Read in full first, so a failed download leaves the local file as it was.
            var data = new MemoryStream();
            client.DownloadFile(fromFilePath, data);
            File.WriteAllBytes(toFilePath, data.ToArray());
        }

        public override void Close()
        {
            client.Disconnect();
            client.Dispose();
        }
    }
}
