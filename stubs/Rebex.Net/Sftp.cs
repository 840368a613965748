// Stand-in for Rebex.Net.Sftp: an SFTP client over the SSH.NET package. Connect names the server;
// Login connects and logs in (State is then Ready). Uploads copy the data themselves so that
// TransferProgress is raised as it goes and AbortTransfer (also from a TransferProgress handler)
// stops the transfer.
using System;
using System.IO;
using Renci.SshNet;

namespace Rebex.Net
{
    public class Sftp : IDisposable
    {
        private SftpClient _client;
        private string _host;
        private int _port = 22;
        private int _timeout = 60000;
        private volatile bool _abort;

        public event EventHandler<SftpTransferProgressEventArgs> TransferProgress;

        /// <summary>Milliseconds to wait for the server.</summary>
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                if (_client != null)
                    _client.OperationTimeout = TimeSpan.FromMilliseconds(value);
            }
        }

        public SftpState State
        {
            get { return _client != null && _client.IsConnected ? SftpState.Ready : SftpState.Disconnected; }
        }

        public void Connect(string serverName, int port)
        {
            _host = serverName;
            _port = port;
        }

        public void Login(string userName, string password)
        {
            if (_client != null)
                _client.Dispose();
            var info = new ConnectionInfo(_host, _port, userName, new PasswordAuthenticationMethod(userName, password))
            {
                Timeout = TimeSpan.FromMilliseconds(_timeout)
            };
            _client = new SftpClient(info);
            _client.OperationTimeout = TimeSpan.FromMilliseconds(_timeout);
            _client.Connect();
        }

        public SftpConnectionState GetConnectionState()
        {
            return new SftpConnectionState(_client != null && _client.IsConnected);
        }

        public bool DirectoryExists(string path)
        {
            return Client.Exists(path) && Client.GetAttributes(path).IsDirectory;
        }

        public void CreateDirectory(string path)
        {
            Client.CreateDirectory(path);
        }

        public bool FileExists(string path)
        {
            return Client.Exists(path) && Client.GetAttributes(path).IsRegularFile;
        }

        public void DeleteFile(string path)
        {
            Client.DeleteFile(path);
        }

        /// <summary>The size of a remote file; throws when there is no such file.</summary>
        public long GetFileLength(string path)
        {
            return Client.GetAttributes(path).Size;
        }

        /// <summary>Uploads a local file (replacing the remote one); returns the bytes sent.</summary>
        public long PutFile(string localPath, string remotePath)
        {
            using (var source = File.OpenRead(localPath))
                return PutFile(source, remotePath, 0, -1);
        }

        /// <summary>
        /// Uploads from the stream's position: length bytes, or to its end when length is -1,
        /// written into the remote file from remoteOffset on (at 0 the remote file is replaced).
        /// </summary>
        public long PutFile(Stream sourceStream, string remotePath, long remoteOffset, long length)
        {
            _abort = false;
            long sent = 0;
            using (var target = Client.Open(remotePath, remoteOffset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write))
            {
                if (remoteOffset > 0)
                    target.Seek(remoteOffset, SeekOrigin.Begin);
                var buffer = new byte[64 * 1024];
                while (length < 0 || sent < length)
                {
                    int want = length < 0 ? buffer.Length : (int)Math.Min(buffer.Length, length - sent);
                    int read = sourceStream.Read(buffer, 0, want);
                    if (read <= 0)
                        break;
                    target.Write(buffer, 0, read);
                    sent += read;
                    TransferProgress?.Invoke(this, new SftpTransferProgressEventArgs(read));
                    if (_abort)
                        throw new OperationCanceledException("The transfer was aborted.");
                }
            }
            return sent;
        }

        /// <summary>Stops the transfer under way.</summary>
        public void AbortTransfer()
        {
            _abort = true;
        }

        public void Disconnect()
        {
            if (_client != null && _client.IsConnected)
                _client.Disconnect();
        }

        public void Dispose()
        {
            if (_client != null)
                _client.Dispose();
        }

        private SftpClient Client
        {
            get
            {
                if (_client == null)
                    throw new InvalidOperationException("Not connected to the server.");
                return _client;
            }
        }
    }
}
