/*
 * Builds a MailMessage from a subject, body and addresses, then delivers it by posting a
 * URL-encoded form to an HTTP mail relay rather than over SMTP. The constructor cleans the address
 * lists and may show a progress notification; AddAttachment adds files to the message and Close
 * disposes them. Send first drops addresses listed in the preferences' SMTP blacklist from To and
 * CC. It then posts recipients, subject, body, CC and one optional file with an HMAC-SHA256
 * signature header. An SMTP client builder with its completion handler, and static reachability
 * probes, complete the class.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Flow.Lib.Exceptions;
using Flow.Lib.Preferences;
using StructureMap;
using System.Net.Mail;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Flow.Lib.Net
{
    public class Emailer
    {
        public NotificationProgressInfo ProgressInfo { get; set; }

        /// <summary>
        /// Built once by the full constructor; Send reads its To, CC, Subject and Body, and Close
        /// and the SMTP completion handler dispose its attachments.
        /// </summary>
        private MailMessage _mail;

        public Emailer(string subject, string body) : this(subject, body, true)
        {
        }


        public Emailer(string subject, string body, bool showProgress) : this(subject, body, showProgress, null, null, null)
        {

        }

        /// <summary>
        /// These defaults stand unless the constructor receives a to or from argument longer than
        /// one character.
        /// </summary>
        string TO_EMAIL = "errors@support.example";
        string FROM_EMAIL = "errors@support.example";
        /// <summary>
        /// Only InitClient reads these SMTP settings, and it overwrites them from the preferences
        /// when those name a server.
        /// </summary>
        string SMTP_SERVER = "email-smtp.us-east-1.amazonaws.com";
        string SMTP_USER = "<smtp-user>";
        string SMTP_PASSWORD = "<smtp-password>";
        int SMTP_PORT = 587;
        bool SMTP_ENABLE_SSL = true;

        public Emailer(string subject, string body, bool showProgress, string to, string from, string cc)
        {
            while (to != null && (to.EndsWith(" ") || to.EndsWith(","))) {
                to = to.TrimEnd(' ').TrimEnd(',');
            }
            while (from != null && (from.EndsWith(" ") || from.EndsWith(","))) {
                from = from.TrimEnd(' ').TrimEnd(',');
            }
            while (cc != null && (cc.EndsWith(" ") || cc.EndsWith(","))) {
                cc = cc.TrimEnd(' ').TrimEnd(',');
            }

            // A null, empty or one-character value counts as absent, keeping the default address.
            if (to != null && to.Length > 1)
            {
                TO_EMAIL = to;
            }

            if (from != null && from.Length > 1)
            {
                FROM_EMAIL = from;
            }

            FROM_EMAIL = FROM_EMAIL.Replace(';', ',').Replace(':', ',');
            TO_EMAIL = TO_EMAIL.Replace(';', ',').Replace(':', ',');


            _mail = new MailMessage(FROM_EMAIL, TO_EMAIL, subject, body);
            // CC gets the same length test and separator change but has no default, so a short or
            // null cc adds no CC.
            if (cc != null && cc.Length > 1)
            {
                cc = cc.Replace(';', ',').Replace(':', ',');
                _mail.CC.Add(cc);
            }
            // The progress service comes from the StructureMap container; the notification is
            // shown and marked complete here in the constructor, before Send is called.
            if (showProgress)
            {
                ProgressInfo = new NotificationProgressInfo("Sending Error Report", "Sending email...");
                IShowsNotificationProgress progress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
                progress.ShowNotification(ProgressInfo);
                ProgressInfo.NotificationProgress = progress;
                ProgressInfo.Complete("Done Sending Email");
            }
        }

        /// <summary>
        /// Attaches the file as a generic binary part and copies its file-system creation, write
        /// and access times into the content disposition. The attachment holds the file open until
        /// Close or the SMTP completion handler disposes it. Send posts only its own file argument,
        /// not these attachments.
        /// </summary>
        public void AddAttachment(string file)
        {
            Attachment attachment = new Attachment(file, "application/octet-stream");
            System.Net.Mime.ContentDisposition disposition = attachment.ContentDisposition;
            disposition.CreationDate = File.GetCreationTime(file);
            disposition.ModificationDate = File.GetLastWriteTime(file);
            disposition.ReadDate = File.GetLastAccessTime(file);
            _mail.Attachments.Add(attachment);
        }

        /// <summary>
        /// A null PreferenceManager skips blacklist filtering; a null, empty or missing file sends
        /// the message with no attachment.
        /// </summary>
        public void Send(PreferenceManager PreferenceManager, string file)
        {
            if (PreferenceManager != null && string.IsNullOrEmpty(PreferenceManager.Application.SMTP_BLACKLIST) == false)
            {
                // SMTP_BLACKLIST is split on commas without trimming. Each entry removes at most
                // the first matching To and the first matching CC address, compared
                // case-insensitively.
                foreach (var email in PreferenceManager.Application.SMTP_BLACKLIST.Split(',').ToList())
                {
                    if (_mail.To.Any(m => m.Address.ToLower() == email.ToLower()))
                    {
                        _mail.To.Remove(_mail.To.First(m => m.Address.ToLower() == email.ToLower()));
                    }
                    if (_mail.CC.Any(m => m.Address.ToLower() == email.ToLower()))
                    {
                        _mail.CC.Remove(_mail.CC.First(m => m.Address.ToLower() == email.ToLower()));
                    }

                }

            }


            var httpWebRequest = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["MailRelayUrl"] ?? "https://mail-relay.example/api/v1/send-email");


            string toEmail = "";
            foreach (var email in _mail.To)
            {
                toEmail += email.Address + ",";
            }
            toEmail = toEmail.Trim(',').Replace(" ", "");

            string ccEmail = "";
            foreach (var email in _mail.CC)
            {
                ccEmail += email.Address + ",";
            }
            ccEmail = ccEmail.Trim(',').Replace(" ", "");

            // The Flow-Signature value signs "to-subject-body" built from the joined recipient
            // string, so CC and the attachment lie outside the signature.
            string hash = hmacSHA256(toEmail + "-" + _mail.Subject + "-" + _mail.Body, @"<signing-key>"); 

            httpWebRequest.Method = "POST";
            httpWebRequest.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
            httpWebRequest.Headers.Add("Flow-Signature", hash);

            // Each value is URL-encoded separately and joined with &; cc is added only when CC
            // still holds an address after filtering.
            string postData = "to=" + HttpUtility.UrlEncode(toEmail);
            postData += "&subject=" + HttpUtility.UrlEncode(_mail.Subject);
            postData += "&message=" + HttpUtility.UrlEncode(_mail.Body);
            if (_mail.CC.Count > 0)
            {
                postData += "&cc=" + HttpUtility.UrlEncode(ccEmail);
            }

            postData += "&clientLogs[flowVersion]=" + FlowContext.GetFlowVersion();
            postData += "&clientLogs[ActivationKey]=ADD LATER";


            var attachmentNumber = 0;
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                // The type defaults to PDF; only an extension ending in lowercase "jpg" switches
                // it, so ".JPG" or ".png" are posted as application/pdf.
                var postFileType = "application/pdf";
                if(Path.GetExtension(file).EndsWith("jpg"))
                {
                    postFileType = "image/jpg";
                }


                postData += "&attachments[" + attachmentNumber + "][filename]=" + HttpUtility.UrlEncode(Path.GetFileName(file));
                postData += "&attachments[" + attachmentNumber + "][type]=" + HttpUtility.UrlEncode(postFileType);
                // The whole file is read into memory and URL-encoded byte by byte, so the form
                // body grows with the file.
                postData += "&attachments[" + attachmentNumber + "][contents]=" + HttpUtility.UrlEncode(File.ReadAllBytes(file));


                attachmentNumber++;
            }



            // Writing the form and reading the response share one try. Any exception, including
            // the WebException that GetResponse raises for an error status, is caught and not
            // rethrown, so Send returns normally either way.
            try
            {
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(postData);
                    streamWriter.Flush();
                    streamWriter.Close();


                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception exc)
            {
                var message = exc.Message;
            }
        }

        /// <summary>
        /// Produces 64 lowercase hex characters, two per byte of the 32-byte digest through the
        /// "x2" format.
        /// </summary>
        static string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Both key and data go through ASCII encoding, so every non-ASCII character, such as "é",
        /// is hashed as '?'. BitConverter yields "AB-CD-..."; removing the dashes and lowercasing
        /// leaves 64 hex characters.
        /// </summary>
        static string hmacSHA256(string data, string key)
        {
            using (HMACSHA256 sha256Hash = new HMACSHA256(Encoding.ASCII.GetBytes(key)))
            {
                // ComputeHash - returns byte array  
                byte[] result = sha256Hash.ComputeHash(Encoding.ASCII.GetBytes(data)); return BitConverter.ToString(result).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// When preferences name an SMTP server, all five settings are copied over the instance
        /// fields, which then keep those values; otherwise the field defaults are used.
        /// SendCompleted is wired so that an asynchronous send disposes the attachments and reports
        /// its outcome.
        /// </summary>
        private SmtpClient InitClient(PreferenceManager PreferenceManager)
        {
            if (PreferenceManager != null && string.IsNullOrEmpty(PreferenceManager.Application.SMTP_SERVER) == false)
            {
                SMTP_SERVER = PreferenceManager.Application.SMTP_SERVER;
                SMTP_USER = PreferenceManager.Application.SMTP_USER;
                SMTP_PASSWORD = PreferenceManager.Application.SMTP_PASSWORD;
                SMTP_PORT = PreferenceManager.Application.SMTP_PORT;
                SMTP_ENABLE_SSL = PreferenceManager.Application.SMTP_ENABLE_SSL;
            }

            SmtpClient client = new SmtpClient(SMTP_SERVER);
            NetworkCredential cred = new NetworkCredential(SMTP_USER, SMTP_PASSWORD);
            
            
            
            client.UseDefaultCredentials = false;
            client.Credentials = cred;
            client.Port = SMTP_PORT;
            client.EnableSsl = SMTP_ENABLE_SSL;
            client.SendCompleted += new System.Net.Mail.SendCompletedEventHandler(emailClient_SendCompleted);

            return client;
        }

        /// <summary>
        /// Disposes every attachment first, freeing the files whether the send succeeded or not. It
        /// then completes the progress notification on success, or throws EmailException carrying
        /// this emailer and the event arguments on failure.
        /// </summary>
        private void emailClient_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {

            foreach (var attachment in _mail.Attachments)
            {
                attachment.Dispose();
            }

            if (e.Error == null)
            {
                if (ProgressInfo != null)
                {
                    ProgressInfo.Complete("Email sent.");
                }
                return;
            }
            throw new EmailException(this, e);
        }

        /// <summary>
        /// Counts any successful open of the page (the InternetCheckUrl setting) as being online;
        /// every exception, a missing setting included, means offline.
        /// </summary>
        public static bool CheckForInternetConnection() {
            try
            {
                using (var client = new WebClient())
                using (var stream = client.OpenRead(ConfigurationManager.AppSettings["InternetCheckUrl"]))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one ICMP echo; any status other than Success, and any exception such as an
        /// unresolvable host or a null argument, gives false.
        /// </summary>
        public static bool PingServer(string pingTestURL)
        {
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();

            try
            {
                var pingStatus = ping.Send(pingTestURL).Status;

                if (pingStatus == IPStatus.Success)
                    return true;
                else
                    return false;

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Only a 200 response gives true. Other statuses that do not throw give false, and error
        /// statuses arrive as WebException and also give false. Other exception types, such as a
        /// malformed or null URL, reach the caller.
        /// </summary>
        public static bool ConnectionAvailable(string strServer)
        {
            try
            {
                HttpWebResponse reqFP = (HttpWebResponse)HttpWebRequest.Create(strServer).GetResponse();

                if (HttpStatusCode.OK == reqFP.StatusCode)
                {
                    reqFP.Close();
                    return true;
                }
                else
                {
                    reqFP.Close();
                    return false;
                }
            }
            catch (WebException ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Releases the file handles held by attachments added through AddAttachment.
        /// </summary>
        public void Close()
        {
            foreach (var attachment in _mail.Attachments)
            {
                attachment.Dispose();
            }
        }
    }
}
