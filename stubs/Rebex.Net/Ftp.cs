// Stand-in for Rebex.Net.Ftp: an FTP client over the FluentFTP package. Connect names the server;
// Login connects and logs in. Uploads copy the data themselves so that TransferProgress is raised
// as it goes and Abort (also from a TransferProgress handler) stops the transfer.
using System;
using System.IO;
using System.Net;
using FluentFTP;

namespace Rebex.Net
{
    public class Ftp : IDisposable
    {
        private readonly FtpClient _client = new FtpClient();
        private volatile bool _abort;
        private int _timeout = 60000;

        public event EventHandler<FtpTransferProgressEventArgs> TransferProgress;

        /// <summary>Milliseconds to wait for the server.</summary>
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                _client.Config.ConnectTimeout = value;
                _client.Config.ReadTimeout = value;
                _client.Config.DataConnectionConnectTimeout = value;
                _client.Config.DataConnectionReadTimeout = value;
            }
        }

        /// <summary>Passive (the client opens the data connection) or active mode.</summary>
        public bool Passive
        {
            get { return _client.Config.DataConnectionType != FtpDataConnectionType.AutoActive; }
            set { _client.Config.DataConnectionType = value ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive; }
        }

        public FtpState State
        {
            get { return _client.IsConnected ? FtpState.Connected : FtpState.Disconnected; }
        }

        public void Connect(string serverName, int port)
        {
            _client.Host = serverName;
            _client.Port = port;
        }

        public void Login(string userName, string password)
        {
            _client.Credentials = new NetworkCredential(userName, password);
            Timeout = _timeout;
            _client.Connect();
        }

        public FtpConnectionState GetConnectionState()
        {
            return new FtpConnectionState(_client.IsConnected);
        }

        public bool DirectoryExists(string path)
        {
            return _client.DirectoryExists(path);
        }

        public void CreateDirectory(string path)
        {
            _client.CreateDirectory(path, false);
        }

        public bool FileExists(string path)
        {
            return _client.FileExists(path);
        }

        public void DeleteFile(string path)
        {
            _client.DeleteFile(path);
        }

        /// <summary>The size of a remote file; throws when there is no such file.</summary>
        public long GetFileLength(string path)
        {
            long size = _client.GetFileSize(path, -1);
            if (size < 0)
                throw new IOException("The remote file '" + path + "' was not found.");
            return size;
        }

        /// <summary>Uploads a local file (replacing the remote one); returns the bytes sent.</summary>
        public long PutFile(string localPath, string remotePath)
        {
            using (var source = File.OpenRead(localPath))
                return PutFile(source, remotePath, 0, -1);
        }

        /// <summary>
        /// Uploads from the stream's position: length bytes, or to its end when length is -1. At
        /// remoteOffset 0 the remote file is replaced; otherwise the data is appended to it (the
        /// caller resumes at the remote file's length).
        /// </summary>
        public long PutFile(Stream sourceStream, string remotePath, long remoteOffset, long length)
        {
            _abort = false;
            long sent = 0;
            bool completed = false;
            Stream target = remoteOffset > 0
                ? _client.OpenAppend(remotePath, FtpDataType.Binary, false)
                : _client.OpenWrite(remotePath, FtpDataType.Binary, false);
            try
            {
                var buffer = new byte[64 * 1024];
                while (length < 0 || sent < length)
                {
                    int want = length < 0 ? buffer.Length : (int)Math.Min(buffer.Length, length - sent);
                    int read = sourceStream.Read(buffer, 0, want);
                    if (read <= 0)
                        break;
                    target.Write(buffer, 0, read);
                    sent += read;
                    TransferProgress?.Invoke(this, new FtpTransferProgressEventArgs(read));
                    if (_abort)
                        throw new OperationCanceledException("The transfer was aborted.");
                }
                completed = true;
            }
            finally
            {
                target.Dispose();
                if (completed)
                    _client.GetReply();
            }
            return sent;
        }

        /// <summary>Stops the transfer under way.</summary>
        public void Abort()
        {
            _abort = true;
        }

        public void Disconnect()
        {
            _client.Disconnect();
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
