using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Flow.Controller.OnlineOrdering;
using Flow.Lib.Net;
using Flow.Schema.LinqModel.DataContext;
using NetServ.Net.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Flow.Controller
{
    /// <summary>
    /// The lab order queue: the folders that orders, exports and uploads leave in
    /// Preferences.Application.LabOrderQueueDirectory, each with its OrderUploadHistory row, and
    /// the sending of them. A lab order is the folder order_&lt;lab order id&gt; (ready once done.txt is
    /// in it); an image-match export ImageMatch_exp_&lt;history id&gt;; a project export
    /// Project_exp_&lt;history id&gt;; a remote image service batch RemoteImageService_&lt;history id&gt;
    /// (these three ready once their row has its CreateDate); an image upload
    /// ImageUpload_&lt;history id&gt; (ready once JobInfo.xml is written). Files go to the lab's server
    /// (Upload.ProjectTransfer.HostAddress, ftp:// or sftp:// with user and password) or, for
    /// project exports when S3 is set up, to S3; image uploads go item by item over HTTP. A sent
    /// job's mail file is mailed, its row gets its UploadDate and its folder is removed.
    /// </summary>
    public class LabOrderQueue
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowMasterDataContext FlowMasterDataContext { get; set; }
        private Dispatcher Dispatcher { get; set; }
        private FileTransfer _transfer;
        private List<int> _cancelled = new List<int>();

        /// <summary>
        /// The data context is only touched through the dispatcher, when one is given.
        /// </summary>
        public LabOrderQueue(FlowMasterDataContext flowMasterDataContext, Dispatcher dispatcher)
        {
            FlowMasterDataContext = flowMasterDataContext;
            Dispatcher = dispatcher;
        }

        public string QueueDirectory
        {
            get { return FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory; }
        }

        #region The queue

        /// <summary>
        /// The rows not uploaded yet, as jobs.
        /// </summary>
        public List<UploadJob> PendingJobs()
        {
            List<UploadJob> jobs = null;
            OnMain(() =>
            {
                jobs = FlowMasterDataContext.OrderUploadHistories.Where(h => h.UploadDate == null).ToList().Select(h => new UploadJob
                {
                    OrderUploadHistoryID = h.OrderUploadHistoryID,
                    LabOrderId = h.LabOrderId,
                    IQOrderId = h.IQOrderId,
                    ProjectName = h.ProjectName,
                    ProjectGuid = h.ProjectGuid,
                    ComputerName = h.ComputerName,
                    FlowVersion = h.FlowVersion,
                    IsImageMatchExport = h.IsImageMatchExport,
                    IsRemoteImageServiceUpload = h.IsRemoteImageServiceUpload,
                    IsImageUpload = h.IsImageUpload,
                    SubjectCount = h.SubjectCount ?? 0,
                    ImageCount = h.ImageCount ?? 0,
                    PackageCount = h.PackageCount ?? 0,
                    CreateDate = h.CreateDate,
                    UploadDate = h.UploadDate,
                    IsRedo = h.IsRedo,
                    Comments = h.Comments,
                    UploadType = h.UploadType
                }).ToList();
            });
            return jobs;
        }

        /// <summary>
        /// The folder of a job in the queue directory, whether it is there or not.
        /// </summary>
        public string JobDirectory(UploadJob job)
        {
            string name;
            if (job.IsLabOrder)
                name = "order_" + job.LabOrderId;
            else if (job.IsImageUpload == true)
                name = "ImageUpload_" + job.OrderUploadHistoryID;
            else if (job.IsImageMatchExport == true)
                name = "ImageMatch_exp_" + job.OrderUploadHistoryID;
            else if (job.IsRemoteImageServiceUpload == true)
                name = "RemoteImageService_" + job.OrderUploadHistoryID;
            else
                name = "Project_exp_" + job.OrderUploadHistoryID;
            return Path.Combine(QueueDirectory, name);
        }

        /// <summary>
        /// Whoever queues a job writes its last piece last: done.txt for a lab order, JobInfo.xml
        /// for an image upload, the row's CreateDate for the others.
        /// </summary>
        public bool IsReady(UploadJob job)
        {
            string dir = JobDirectory(job);
            if (!Directory.Exists(dir))
                return false;
            if (job.IsLabOrder)
                return File.Exists(Path.Combine(dir, "done.txt"));
            if (job.IsImageUpload == true)
                return File.Exists(Path.Combine(dir, "JobInfo.xml"));
            return job.CreateDate != null;
        }

        /// <summary>
        /// Sends every job that is ready, one after the other; returns how many were sent. A job
        /// that fails stays in the queue for the next pass.
        /// </summary>
        public int SendReadyJobs()
        {
            int sent = 0;
            foreach (UploadJob job in PendingJobs())
            {
                if (!IsReady(job) || _cancelled.Contains(job.OrderUploadHistoryID))
                    continue;
                try
                {
                    if (Send(job))
                    {
                        MarkUploaded(job);
                        sent++;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Upload of queue job {0} ({1}) failed: {2}", job.OrderUploadHistoryID, job.UploadTypeA, ex.Message);
                }
                finally
                {
                    CloseTransfer();
                }
            }
            return sent;
        }

        /// <summary>
        /// Sends one job's files and its mail; false when something was not sent.
        /// </summary>
        public bool Send(UploadJob job)
        {
            string dir = JobDirectory(job);
            logger.Info("Sending queue job {0}: {1} {2}", job.OrderUploadHistoryID, job.UploadTypeA, dir);
            bool done;
            if (job.IsImageUpload == true)
                done = SendImageUploads(dir);
            else if (job.IsLabOrder)
                done = SendFiles(dir, RemoteBase() + "/" + Path.GetFileName(dir));
            else if (job.IsImageMatchExport == true)
                done = SendFiles(dir, RemoteImageMatchDirectory());
            else if (job.IsRemoteImageServiceUpload == true)
                done = SendFiles(dir, RemoteBase() + "/RemoteImageService/" + job.ProjectGuid);
            else if (!String.IsNullOrEmpty(FlowMasterDataContext.PreferenceManager.Application.S3AccessKey))
                done = SendToS3(dir, job.UploadType != null && job.UploadType.Contains("New Project"));
            else
                done = SendFiles(dir, RemoteBase());

            if (done && !_cancelled.Contains(job.OrderUploadHistoryID))
                SendMail(dir);
            return done && !_cancelled.Contains(job.OrderUploadHistoryID);
        }

        /// <summary>
        /// Stamps the job's row as uploaded and takes its folder out of the queue.
        /// </summary>
        public void MarkUploaded(UploadJob job)
        {
            OnMain(() =>
            {
                OrderUploadHistory row = FlowMasterDataContext.OrderUploadHistories.FirstOrDefault(h => h.OrderUploadHistoryID == job.OrderUploadHistoryID);
                if (row != null)
                {
                    row.UploadDate = DateTime.Now;
                    FlowMasterDataContext.SubmitChanges();
                    FlowMasterDataContext.RefreshOrderUploadHistoryList();
                }
            });
            DeleteDirectory(JobDirectory(job));
        }

        /// <summary>
        /// Takes a job out of the queue: a transfer under way for it stops, its folder and its row
        /// are removed.
        /// </summary>
        public void Cancel(OrderUploadHistory row)
        {
            _cancelled.Add(row.OrderUploadHistoryID);
            if (_transfer != null)
                _transfer.AbortTransfer();
            UploadJob job = new UploadJob
            {
                OrderUploadHistoryID = row.OrderUploadHistoryID,
                LabOrderId = row.LabOrderId,
                IsImageMatchExport = row.IsImageMatchExport,
                IsRemoteImageServiceUpload = row.IsRemoteImageServiceUpload,
                IsImageUpload = row.IsImageUpload
            };
            DeleteDirectory(JobDirectory(job));
            OnMain(() =>
            {
                FlowMasterDataContext.OrderUploadHistories.DeleteOnSubmit(row);
                FlowMasterDataContext.SubmitChanges();
                FlowMasterDataContext.RefreshOrderUploadHistoryList();
            });
        }

        #endregion

        #region Lab server (FTP / SFTP)

        /// <summary>
        /// Sends the folder's files (not its mail file) into remoteDirectory on the lab's server;
        /// done.txt goes last, so the lab sees a complete order.
        /// </summary>
        private bool SendFiles(string dir, string remoteDirectory)
        {
            List<string> files = Directory.GetFiles(dir).Where(f => !IsMailFile(f)).OrderBy(f => Path.GetFileName(f).Equals("done.txt", StringComparison.OrdinalIgnoreCase)).ToList();
            FileTransfer transfer = OpenTransfer();
            foreach (string file in files)
            {
                string remoteFile = remoteDirectory.TrimEnd('/') + "/" + Path.GetFileName(file);
                if (!transfer.SendFile(file, remoteFile))
                    return false;
            }
            return true;
        }

        private FileTransfer OpenTransfer()
        {
            if (_transfer == null)
            {
                Uri host = HostUri();
                string user = "anonymous", password = "";
                if (!String.IsNullOrEmpty(host.UserInfo))
                {
                    string[] parts = host.UserInfo.Split(new[] { ':' }, 2);
                    user = Uri.UnescapeDataString(parts[0]);
                    if (parts.Length > 1)
                        password = Uri.UnescapeDataString(parts[1]);
                }
                bool sftp = host.Scheme == "sftp";
                int port = host.Port > 0 ? host.Port : (sftp ? 22 : 21);
                _transfer = new FileTransfer(host.Host, port, user, password, sftp, null);
                _transfer.autoCloseUploadDialog = true;
                _transfer.Connect();
            }
            return _transfer;
        }

        private void CloseTransfer()
        {
            if (_transfer != null)
            {
                try
                {
                    _transfer.Disconnect();
                }
                catch (Exception ex)
                {
                    logger.Warn("Closing the lab server connection: " + ex.Message);
                }
                _transfer = null;
            }
        }

        private Uri HostUri()
        {
            string address = FlowMasterDataContext.PreferenceManager.Upload.ProjectTransfer.HostAddress;
            if (String.IsNullOrEmpty(address))
                throw new InvalidOperationException("No lab server address is set (Upload preferences).");
            if (!address.Contains("://"))
                address = "ftp://" + address;
            return new Uri(address);
        }

        private string RemoteBase()
        {
            return HostUri().AbsolutePath.TrimEnd('/');
        }

        private string RemoteImageMatchDirectory()
        {
            string dir = FlowMasterDataContext.PreferenceManager.Upload.ProjectTransfer.RemoteImageMatchDirectory;
            return String.IsNullOrEmpty(dir) ? RemoteBase() : dir;
        }

        #endregion

        #region S3

        /// <summary>
        /// Sends a project export's files to the lab's S3 bucket (the new projects bucket for new
        /// projects).
        /// </summary>
        private bool SendToS3(string dir, bool isNewProject)
        {
            string bucket, prefix;
            S3Target(isNewProject, out bucket, out prefix);
            using (AmazonS3Client client = S3Client())
            {
                TransferUtility transfer = new TransferUtility(client);
                foreach (string file in Directory.GetFiles(dir).Where(f => !IsMailFile(f)))
                {
                    transfer.Upload(file, bucket, S3Key(prefix, Path.GetFileName(file)));
                }
            }
            return true;
        }

        /// <summary>
        /// Whether the lab's bucket already holds a file of that name (false when S3 is not set
        /// up).
        /// </summary>
        public bool S3ExistsFile(string fileName, bool isNewProject)
        {
            if (String.IsNullOrEmpty(FlowMasterDataContext.PreferenceManager.Application.S3AccessKey))
                return false;
            string bucket, prefix;
            S3Target(isNewProject, out bucket, out prefix);
            try
            {
                using (AmazonS3Client client = S3Client())
                {
                    client.GetObjectMetadata(new GetObjectMetadataRequest { BucketName = bucket, Key = S3Key(prefix, fileName) });
                    return true;
                }
            }
            catch (AmazonS3Exception ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                    return false;
                logger.Error("S3 lookup of {0} failed: {1}", fileName, ex.Message);
                return false;
            }
        }

        private void S3Target(bool isNewProject, out string bucket, out string prefix)
        {
            var app = FlowMasterDataContext.PreferenceManager.Application;
            bucket = isNewProject && !String.IsNullOrEmpty(app.S3BucketNameNewProjects) ? app.S3BucketNameNewProjects : app.S3BucketName;
            prefix = isNewProject && !String.IsNullOrEmpty(app.S3BucketNameNewProjects) ? app.S3SubDirNewProjects : app.S3SubDir;
        }

        private static string S3Key(string prefix, string fileName)
        {
            return String.IsNullOrEmpty(prefix) ? fileName : prefix.TrimEnd('/') + "/" + fileName;
        }

        private AmazonS3Client S3Client()
        {
            var app = FlowMasterDataContext.PreferenceManager.Application;
            // The region preference is written "USEast2" where the export panel reads it and "us-east-1" where
            // the SYDEVEX dialog does; both name the same regions, and others fall back to USEast1 as there.
            RegionEndpoint region = new[] { RegionEndpoint.USEast2, RegionEndpoint.USWest1, RegionEndpoint.USWest2 }
                .FirstOrDefault(r => r.SystemName.Replace("-", "") == (app.S3Region ?? "").ToLower().Replace("-", "")) ?? RegionEndpoint.USEast1;
            return new AmazonS3Client(app.S3AccessKey, app.S3SecretKey, region);
        }

        #endregion

        #region Image uploads (HTTP)

        /// <summary>
        /// Sends the items of an image upload job one by one; JobInfo.xml is rewritten with the
        /// items still to send after each one, so a stopped job goes on where it stopped.
        /// </summary>
        private bool SendImageUploads(string dir)
        {
            string jobFile = Path.Combine(dir, "JobInfo.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(ImageUploadJob));
            ImageUploadJob job;
            using (StreamReader sr = new StreamReader(jobFile))
            {
                job = (ImageUploadJob)serializer.Deserialize(sr);
            }
            while (job.images.Count > 0)
            {
                ImageUploadItem item = job.images[0];
                string file = Path.IsPathRooted(item.ImageName) ? item.ImageName : Path.Combine(dir, item.ImageName);
                if (!SendImage(item, file))
                    return false;
                job.images.RemoveAt(0);
                using (StreamWriter sw = new StreamWriter(jobFile))
                {
                    serializer.Serialize(sw, job);
                }
            }
            return true;
        }

        private bool SendImage(ImageUploadItem item, string file)
        {
            if (item.Method == "PUT")
                return PutFile(item, file);
            if (!String.IsNullOrEmpty(item.GalleryGuid))
                return PostGalleryImage(item, file);
            logger.Error("Queue image item of unknown kind: " + item.ImageName);
            return false;
        }

        /// <summary>
        /// The file as the body of a PUT to its address, with the item's headers and credentials and,
        /// as the direct upload sends it, the body's MD5 (x-iq-etag).
        /// </summary>
        private bool PutFile(ImageUploadItem item, string file)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.Url);
            request.Method = "PUT";
            request.ContentType = String.IsNullOrEmpty(item.ContentType) ? (file.ToLower().EndsWith(".png") ? "image/png" : "image/jpeg") : item.ContentType;
            if (!String.IsNullOrEmpty(item.Username))
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(item.Username + ":" + item.Password)));
            foreach (ImageUploadHeader header in item.HttpHeaders)
                request.Headers.Add(header.header, header.value);
            byte[] body = File.ReadAllBytes(file);
            using (MD5 hasher = MD5.Create())
                request.Headers.Add("x-iq-etag", BitConverter.ToString(hasher.ComputeHash(body)).Replace("-", "").ToLower());
            request.ContentLength = body.Length;
            using (Stream rs = request.GetRequestStream())
            {
                rs.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                return (int)response.StatusCode < 300;
            }
        }

        /// <summary>
        /// An image for an online gallery (the e-commerce API's CreateImage): the file, its MD5 and
        /// the gallery and subject it belongs to, as JSON.
        /// </summary>
        private bool PostGalleryImage(ImageUploadItem item, string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            string md5;
            using (MD5 hasher = MD5.Create())
            {
                md5 = Convert.ToBase64String(hasher.ComputeHash(bytes));
            }
            JsonObject imgData = new JsonObject();
            imgData.Add("ImageType", 1);
            imgData.Add("GalleryGuid", item.GalleryGuid);
            imgData.Add("SubjectPassword", item.SubjectPassword);
            imgData.Add("OriginalImageFilename", Path.GetFileName(item.ImageName));
            imgData.Add("ThumbnailBase64", Convert.ToBase64String(bytes));
            imgData.Add("ThumbnailMd5", md5);
            JsonWriter writer = new JsonWriter();
            imgData.Write(writer);

            ImageUploadHeader key = item.HttpHeaders.FirstOrDefault(h => h.header == "JCart-Api-Key");
            JsonObject result = new OnlineApiHelpers(key == null ? null : key.value).GetJson(item.Url, writer.ToString().Replace("\\/", "/"));
            return result != null;
        }

        #endregion

        #region Mail

        private static bool IsMailFile(string path)
        {
            string name = Path.GetFileName(path).ToLower();
            return name == "mail.txt" || name.EndsWith("_mail.txt");
        }

        /// <summary>
        /// Mails the job's mail file: To, From, CC, Subject and Attatchment lines, then the text;
        /// a HistoryID line is left out.
        /// </summary>
        private void SendMail(string dir)
        {
            string mailFile = Directory.GetFiles(dir).FirstOrDefault(IsMailFile);
            if (mailFile == null)
                return;
            string to = null, from = null, cc = null, subject = "", attachment = null;
            StringBuilder body = new StringBuilder();
            foreach (string line in File.ReadAllLines(mailFile))
            {
                if (line.StartsWith("To: "))
                    to = line.Substring(4);
                else if (line.StartsWith("From: "))
                    from = line.Substring(6);
                else if (line.StartsWith("CC: "))
                    cc = line.Substring(4);
                else if (line.StartsWith("Subject: "))
                    subject = line.Substring(9);
                else if (line.StartsWith("Attatchment: "))
                    attachment = line.Substring(13);
                else if (!line.StartsWith("HistoryID: "))
                    body.AppendLine(line);
            }
            if (attachment != null && !File.Exists(attachment))
                attachment = Path.Combine(dir, Path.GetFileName(attachment));
            new Emailer(subject, body.ToString(), false, to, from, cc).Send(FlowMasterDataContext.PreferenceManager, attachment);
        }

        #endregion

        private void OnMain(Action action)
        {
            if (Dispatcher != null && !Dispatcher.CheckAccess())
                Dispatcher.Invoke(DispatcherPriority.Normal, action);
            else
                action();
        }

        private static void DeleteDirectory(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
            catch (Exception ex)
            {
                logger.Warn("Could not remove queue folder {0}: {1}", dir, ex.Message);
            }
        }
    }
}
