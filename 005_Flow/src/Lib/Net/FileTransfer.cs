/*
 * Uploads one local file to a remote path over SFTP or FTP through the Rebex clients, with the
 * protocol fixed by a constructor flag, while driving an optional progress notification and a
 * running byte count. SendFile connects on demand, deletes an existing remote copy of a small
 * file, creates the remote directory and puts the file. On failure a file under 10 MB ends with
 * false, while a larger one enters a loop that reconnects and resumes from the remote length.
 * Connect and Disconnect create and drop the client shared with SendFile, and the progress
 * handlers count bytes and abort on cancel.
 */
using Flow.Lib.Helpers;
using System;
using System.IO;
using Rebex.Net;
using NLog;
using System.Threading;

namespace Flow.Lib.Net
{
    public class FileTransfer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Connection settings fixed at construction and used by every Connect.
        /// </summary>
        private string _host;
        private int _port;
        private string _username;
        private string _password;
        /// <summary>
        /// Selects the protocol in every method, so an instance works through one of sftpClient and
        /// ftpClient.
        /// </summary>
        private bool _useSftp;
        /// <summary>
        /// Doubles as a switch: SendFile replaces a non-null value with its own notification, and
        /// null means no progress UI for the transfer.
        /// </summary>
        private NotificationProgressInfo _progressInfo;
        /// <summary>
        /// Exact local file length, the denominator of the percentage; set at the start of each
        /// SendFile.
        /// </summary>
        private long _allBytes;
        /// <summary>
        /// Only ever increased, by the progress handlers; it is reported through SentBytesUpdated
        /// and BytesSent.
        /// </summary>
        private long _bytesSent;
        /// <summary>
        /// Set by AbortTransfer; whichever progress handler or retry catch acts on it clears it
        /// again, so one request stops one transfer.
        /// </summary>
        private bool _abortTransfer;

        /// <summary>
        /// Created by Connect and disposed and set to null by Disconnect, so a reference taken from
        /// outside can go stale after a retry.
        /// </summary>
        public Sftp sftpClient;
        public Ftp ftpClient;

        /// <summary>
        /// After a finished upload, true completes the notification and false leaves it open with a
        /// Done button.
        /// </summary>
        public bool autoCloseUploadDialog;

        /// <summary>
        /// Starts with an empty delegate so it can be raised with no null check; the argument is
        /// the cumulative byte count.
        /// </summary>
        public event EventHandler<Helpers.EventArgs<long>> SentBytesUpdated = delegate(object sender, Helpers.EventArgs<long> args) { };

        public long BytesSent { get { return _bytesSent; } }

        /// <summary>
        /// Only stores the settings; nothing connects until Connect or SendFile.
        /// </summary>
        public FileTransfer(string host, int port, string username, string password, bool useSftp, NotificationProgressInfo progressInfo)
        {
            _host = host;
            _port = port;
            _username = username;
            _password = password;
            _useSftp = useSftp;
            _progressInfo = progressInfo;
        }

        /// <summary>
        /// Returns true after a full or resumed upload, and false when a file under 10 MB fails or
        /// a cancellation is caught while retrying; other failures can leave as exceptions.
        /// </summary>
        public bool SendFile(string localFile, string remoteFile)
        {
            // prepare notification:
            var fileName = new FileInfo(localFile).Name;
            // Integer division rounds down to whole megabytes: 10,380,902 bytes (about 9.9 MB)
            // gives 9, so the small-file rules apply to anything below 10,485,760 bytes.
            var fileSize = new FileInfo(localFile).Length / 1048576;
            logger.Info("Uploading file size (MB): " + fileSize);

            if (_progressInfo != null)
            {
                // The replacement is titled with the file name, counts 0 to 100 to match the
                // handlers' percentage, allows cancel and is shown at once.
                _progressInfo = new NotificationProgressInfo("Uploading " + fileName, "Sending File To Server");
                _progressInfo.Count = 100;
                _progressInfo.Index = 0;
                _progressInfo.NotificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
                _progressInfo.AllowCancel = true;
                _progressInfo.Display(true);
            }

            _allBytes = new FileInfo(localFile).Length;

            // try to transfer file:
            if (_useSftp)
            {
                try
                {
                    // A client still Connected or Ready from an earlier SendFile is reused, so one
                    // instance can send several files in one session.
                    if (sftpClient == null || (sftpClient.State != SftpState.Connected && sftpClient.State != SftpState.Ready)) { 
                        this.Connect();
                    }
                    // Runs after the connection check, so sftpClient exists for small files.
                    if (fileSize < 10 && sftpClient.FileExists(remoteFile)) { 
                        sftpClient.DeleteFile(remoteFile);
                    }
                    // The parent path is the remote path with "/name" removed: "/up/job/a.zip"
                    // gives "/up/job". Only that single directory is created.
                    string remoteDirectory = remoteFile.Replace("/" + new FileInfo(remoteFile).Name, "");
                    if (!sftpClient.DirectoryExists(remoteDirectory))
                    {
                        sftpClient.CreateDirectory(remoteDirectory);
                    }
                    // Put timeout of 5 seconds here, overriding the 120 seconds that Connect sets;
                    // the FTP branch uses 180 seconds.
                    sftpClient.Timeout = 5000;
                    sftpClient.PutFile(localFile, remoteFile);
                }
                catch (Exception exc)
                {
                    logger.Error("error uploading file: " + localFile);
                    logger.Error(exc.Message);
                    // Small files are not resumed: SendFile tries to delete whatever reached the
                    // server, ignoring errors from that attempt, and returns false.
                    if (fileSize < 10) {

                        if (ftpClient == null || (ftpClient.State == FtpState.Disconnected && ftpClient.State != FtpState.Connected)) {
                            this.Connect();
                        }
                        try { 
                            if (sftpClient.FileExists(remoteFile)) { 
                                sftpClient.DeleteFile(remoteFile);
                            }
                        } catch (Exception e) { }
                        return false;
                    }
                    // Larger files retry by reconnecting and appending the missing tail. The
                    // counter is tested before it is incremented, so passes with counts 0 through
                    // 10 are logged and the twelfth pass rethrows the last error into the catch
                    // below.
                    var retyrCount = 0;
                    do  { 
                        // Disconnect disposes and nulls the client, so the Connect below builds a
                        // new one and subscribes the progress handler again.
                        this.Disconnect();

                        try
                        {
                            if (retyrCount > 10)
                            {
                                throw exc;
                            }
                            else 
                            {
                                logger.Info("retyring failed upload: " + retyrCount++ + " try. last error: " + exc.Message);
                            }

                            if (_progressInfo!= null)
                            {
                                _progressInfo.Update("Sending File To Server... re-connecting now... ");
                            }

                            this.Connect();

                            if (sftpClient.GetConnectionState().Connected)
                            {
                                if (_progressInfo != null)
                                {
                                    _progressInfo.Update("Sending File To Server... resuming upload");
                                }

                                Thread.Sleep(1000);
                                // The remote length is the resume offset: with 300 MB local and
                                // 120 MB already on the server, the stream is positioned at 120 MB
                                // and only the remaining 180 MB is appended. A file that is
                                // already complete sends nothing.
                                var lastSize = sftpClient.GetFileLength(remoteFile);
                                Stream s = System.IO.File.OpenRead(localFile);
                                if (lastSize < s.Length)
                                {
                                    s.Seek(lastSize, SeekOrigin.Begin);
                                    try { 
                                        // A failed resume disconnects and stores its exception, so
                                        // the next log line and the final rethrow report the
                                        // latest error rather than the first.
                                        sftpClient.PutFile(s, remoteFile, lastSize, -1);
                                    } catch (Exception e) {
                                        sftpClient.Disconnect();
                                        exc = e;
                                    }
                                }
                                s.Close();
                            }
                            
                        }
                        catch
                        {
                            // Only a cancellation leaves from here. Every other exception,
                            // including the rethrow after the last retry, is dropped, and the loop
                            // condition decides whether to try again.
                            if ((_progressInfo != null && _progressInfo.IsCanceled) || _abortTransfer)
                            {
                                if (_progressInfo != null)
                                {
                                    _progressInfo.Update("Upload Canceled by user");
                                }
                                sftpClient.AbortTransfer();
                                _abortTransfer = false;
                                return false;
                            }
                        }
                    } while (sftpClient.State == SftpState.Disconnected || (sftpClient.State != SftpState.Connected && sftpClient.State != SftpState.Ready)); 
                }

                // A cancelled notification is not marked finished; otherwise it is set to 100
                // percent.
                if (_progressInfo != null && _progressInfo.IsCanceled == false)
                {
                    _progressInfo.Progress = 100;
                    _progressInfo.Update("Finished Uploading " + fileName);
                    if (autoCloseUploadDialog) {
                        _progressInfo.Complete("Finished Uploading " + fileName);
                    } else {
                        _progressInfo.ShowDoneButton();
                    }
                    
                }
            }
            else
            {


                // FTP follows the same steps with passive mode and a 180-second put timeout. Its
                // retry catch rethrows anything but a cancellation, so FTP failures during retry
                // end SendFile with an exception.
                try
                {
                    if (ftpClient == null || (ftpClient.State == FtpState.Disconnected && ftpClient.State != FtpState.Connected)) {
                        this.Connect();
                    }
                    if (fileSize < 10 && ftpClient.FileExists(remoteFile)) {
                        ftpClient.DeleteFile(remoteFile);
                    }
                    // Passive mode has the client open the data connection, which tends to pass
                    // client-side NAT and firewalls.
                    ftpClient.Passive = true;
                    string remoteDirectory = remoteFile.Replace("/" + new FileInfo(remoteFile).Name, "");
                    if (!ftpClient.DirectoryExists(remoteDirectory))
                    {
                        ftpClient.CreateDirectory(remoteDirectory);
                    }
                    ftpClient.Timeout = 180000;
                    ftpClient.PutFile(localFile, remoteFile);
                }
                catch (Exception exc)
                {
                    logger.Error("error uploading file: " + localFile);
                    logger.Error(exc.Message);
                    if (fileSize < 10) {
                        logger.Error("bailiing on put file attempt");
                        if (ftpClient == null || (ftpClient.State == FtpState.Disconnected && ftpClient.State != FtpState.Connected)) {
                            this.Connect();
                        }
                        try {
                            if (ftpClient.FileExists(remoteFile)) {
                                ftpClient.DeleteFile(remoteFile);
                            }
                        } catch (Exception e) { }
                        return false;
                    }

                    // Same count rule as the SFTP loop: eleven logged retries, then the first or
                    // latest error leaves SendFile through the catch below.
                    var retyrCount = 0;
                    do
                    {                      
                        this.Disconnect();

                        try
                        {
                            if (retyrCount > 10)
                            {
                                throw exc;
                            }
                            else
                            {
                                logger.Info("retyring failed upload: " + retyrCount++ + " try. last error: " + exc.Message);
                            }

                            if (_progressInfo != null)
                            {
                                _progressInfo.Update("Sending File To Server... re-connecting now... ");
                            }

                            this.Connect();

                            if (ftpClient.GetConnectionState().Connected)
                            { 
                                if (_progressInfo != null)
                                {
                                    _progressInfo.Update("Sending File To Server... resuming upload");
                                }

                                Thread.Sleep(1000);
                                var lastSize = ftpClient.GetFileLength(remoteFile);
                                Stream s = System.IO.File.OpenRead(localFile);
                                if (lastSize < s.Length)
                                {
                                    s.Seek(lastSize, SeekOrigin.Begin);
                                    try { 
                                        ftpClient.PutFile(s, remoteFile, lastSize, -1);
                                    } catch (Exception e) {
                                        ftpClient.Disconnect();
                                        exc = e;
                                    }
                                }
                                s.Close();
                            }

                        }
                        catch (Exception exc_)
                        {
                            if ((_progressInfo != null && _progressInfo.IsCanceled) || _abortTransfer)
                            {
                                if (_progressInfo != null)
                                {
                                    _progressInfo.Update("Upload Canceled by user");
                                }
                                ftpClient.Abort();
                                _abortTransfer = false;
                                return false;
                            }
                            throw exc_;
                        }
                    } while (ftpClient.State == FtpState.Disconnected || !ftpClient.GetConnectionState().Connected); 
                }

                if (_progressInfo != null && _progressInfo.IsCanceled == false)
                {
                    _progressInfo.Progress = 100;
                    _progressInfo.Update("Finished Uploading " + fileName);
                    if (autoCloseUploadDialog) {
                        _progressInfo.Complete("Finished Uploading " + fileName);
                    } else {
                        
                        _progressInfo.ShowDoneButton();
                    }
                   
                }
            }
            return true;
        }

        /// <summary>
        /// Returns at once when the current client is connected. Otherwise it reuses or creates the
        /// client, connects, logs in, sets a 120-second timeout and subscribes the progress
        /// handler. An exception from Connect or Login leaves the method with the client assigned
        /// but not logged in.
        /// </summary>
        public void Connect()
        {
            if (_useSftp)
            {
                if (sftpClient != null && sftpClient.GetConnectionState().Connected) {
                    return;
                }
                if (sftpClient == null) { 
                    sftpClient = new Sftp();
                }
                sftpClient.Connect(_host, _port);

                sftpClient.Login(_username, _password);
                sftpClient.Timeout = 120000;


                sftpClient.TransferProgress += client_TransferProgress;
            }
            else
            {
                if (ftpClient != null && ftpClient.GetConnectionState().Connected) {
                    return;
                }
                if (ftpClient == null) { 
                    ftpClient = new Ftp();
                }
                ftpClient.Connect(_host, _port);

                ftpClient.Login(_username, _password);
                ftpClient.Timeout = 120000;


                ftpClient.TransferProgress += client_TransferProgress;
            }
        }

        /// <summary>
        /// Expects a client to exist; disposing and nulling it makes the next Connect start with a
        /// new instance.
        /// </summary>
        public void Disconnect()
        {
            if (_useSftp)
            {
                sftpClient.Disconnect();
                sftpClient.Dispose();
                sftpClient = null;
            }
            else
            {
                ftpClient.Disconnect();
                ftpClient.Dispose();
                ftpClient = null;
            }
        }


        /// <summary>
        /// Only raises the flag; the transfer stops at the next progress event, or in a retry
        /// catch, which aborts the client and clears the flag.
        /// </summary>
        public void AbortTransfer()
        {   
            _abortTransfer = true;
        }

        /// <summary>
        /// Handles FTP progress. On cancellation it aborts the client and clears the flag without
        /// counting. Otherwise it adds the delta, raises SentBytesUpdated with the total and
        /// updates the notification.
        /// </summary>
        private void client_TransferProgress(object sender, FtpTransferProgressEventArgs e)
        {
            Ftp client = (Ftp)sender;

            if ((_progressInfo != null && _progressInfo.IsCanceled) || _abortTransfer)
            {

                if (_progressInfo != null)
                {
                    _progressInfo.Update("Upload Canceled by user");
                }

                client.Abort();
                _abortTransfer = false;
                return;
            }

            this._bytesSent += e.BytesSinceLastEvent;
            this.SentBytesUpdated(this, new Helpers.EventArgs<long>(_bytesSent));

            // The positive-length test avoids dividing by zero for an empty file; 52,428,800 of
            // 209,715,200 bytes gives 25 percent, rounded by Convert.ToInt32.
            if (_progressInfo != null && _allBytes > 0)
            {
                _progressInfo.Progress = Convert.ToInt32(((_bytesSent / (double)_allBytes) * 100));
            }

            if (_progressInfo != null)
            {
                _progressInfo.Update();
            }
        }

        /// <summary>
        /// SFTP twin of the handler above; the overload matches the Sftp event's argument type, and
        /// the cast holds because only Sftp clients subscribe it.
        /// </summary>
        private void client_TransferProgress(object sender, SftpTransferProgressEventArgs e)
        {
            Sftp client = (Sftp)sender;

            if ((_progressInfo != null && _progressInfo.IsCanceled) || _abortTransfer)
            {

                if (_progressInfo != null)
                {
                    _progressInfo.Update("Upload Canceled by user");
                }

                client.AbortTransfer();
                _abortTransfer = false;
                return;
            }

            this._bytesSent += e.BytesSinceLastEvent;
            this.SentBytesUpdated(this, new Helpers.EventArgs<long>(_bytesSent));

            if (_progressInfo != null && _allBytes > 0)
            {
                _progressInfo.Progress = Convert.ToInt32(((_bytesSent / (double)_allBytes) * 100));
            }

            if (_progressInfo != null)
            {
                _progressInfo.Update();
            }
        }
    }
}
