// Stand-in for Tamir.SharpSSH (served by no package registry): only the members sshsft calls.
namespace Tamir.SharpSsh
{
    public abstract class SshTransferProtocolBase
    {
        public abstract void Connect();

        public abstract void Put(string fromFilePath, string toFilePath);

        public abstract void Get(string fromFilePath, string toFilePath);

        public abstract void Close();
    }
}
