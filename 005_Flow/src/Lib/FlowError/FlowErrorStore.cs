/*
 * Sends error reports to support in two ways. Post serializes a FlowErrorStore to XML inside a
 * WebServiceFlowErrorMessage and posts it to a web service as a form item. SendFile uploads an
 * accompanying file to an Amazon S3 bucket under a key derived from the error ID, but only when
 * the reply text it is given contains "--".
 */
using System;
using System.Configuration;
using System.Linq;
using System.Xml.XPath;
using Flow.Lib.Web;
using Flow.Lib.Persister;
using System.IO;
using System.Management;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon;
using Amazon.S3.Transfer;

namespace Flow.Lib.FlowError
{
    public class FlowErrorPost
    {
        private PostSubmitter PostSubmitter { get; set; }

        public FlowErrorPost() : this(new PostSubmitter()) { }
        public FlowErrorPost(PostSubmitter postsubmitter)
        {
            PostSubmitter = postsubmitter;
        }

        /// <summary>
        /// Returns the service response exactly as PostSubmitter.Post gives it, null included.
        /// </summary>
        public string Post(FlowErrorStore src)
        {

            
            WebServiceFlowErrorMessage ErrorMess = new WebServiceFlowErrorMessage();
            ErrorMess.FlowErrorStore = src;


            // The FlowErrorServiceUrl app setting, when present, overrides the built-in address.
            PostSubmitter.Url = ConfigurationManager.AppSettings["FlowErrorServiceUrl"] ?? "https://service.example/activationservice/flowError";
            PostSubmitter.Type = PostSubmitter.PostTypeEnum.Post;
            PostSubmitter.PostItems.Add("WebServiceFlowErrorMessage", ObjectSerializer.ToXmlString(new WebServiceFlowErrorMessage() { FlowErrorStore = src }));
            string result = PostSubmitter.Post();
            if (result == null)
            {
                return null;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Uploads filePath only when returnMsg contains "--" and the file exists; otherwise it
        /// returns without doing anything. Any exception is caught and dropped, including one from
        /// an errorID shorter than four characters, so the caller gets no result.
        /// </summary>
        public void SendFile(string returnMsg, string filePath, string errorID, string accessKey, string secretAccessKey, string bucketName)
        {
            try
            {
                if (!returnMsg.Contains("--"))
                {
                    return;
                }

                if (!File.Exists(filePath))
                {
                    return;
                }

                string extension = (filePath.Split('.').Last());
                // The first two pairs of ID characters form nested folders: errorID "ab12cd" with
                // file "shot.PNG" gives the key Errors/ab/12/ab12cd.png.
                string dir1 = errorID.Substring(0, 2);
                string dir2 = errorID.Substring(2, 2);
                string path = "Errors/" + dir1 + "/" + dir2;
                string objKey = errorID + "." + extension.ToLower();

                TransferUtilityConfig config = new TransferUtilityConfig();
                var endpoint = RegionEndpoint.USEast1;
                // The client is fixed to the US East 1 region with a 300-minute request timeout.
                TransferUtility transferUtil = new TransferUtility(new AmazonS3Client(accessKey, secretAccessKey, new AmazonS3Config { RegionEndpoint = endpoint, Timeout = TimeSpan.FromMinutes(300.0) }), config);

                TransferUtilityUploadRequest request = new TransferUtilityUploadRequest();
                request.FilePath = filePath;
                // The object is stored under the error ID key inside the Errors prefix.
                request.BucketName = bucketName;
                request.Key = path + "/" + objKey;
                transferUtil.Upload(request);
            }
            catch (Exception err)
            {

            }
        }
    }

    /// <summary>
    /// Envelope that Post serializes. Only FlowErrorStore is filled here; ErrorMsg stays unset.
    /// </summary>
    public class WebServiceFlowErrorMessage
    {
        public FlowErrorStore FlowErrorStore { get; set; }
        public string ErrorMsg { get; set; }
        public WebServiceFlowErrorMessage() { }
    }

    /// <summary>
    /// An error report as sent to support: where it happened (computer, version, edition,
    /// project, studio) and what (the user's description, the stack trace).
    /// </summary>
    public class FlowErrorStore
    {
        public string ErrorID { get; set; }
        public DateTime ErrorDate { get; set; }
        public string ComputerId { get; set; }
        public string ActivationKey { get; set; }
        public string FlowVersion { get; set; }
        public string FlowEdition { get; set; }
        public string Memory { get; set; }
        public string FlowUpTime { get; set; }
        public string SessionID { get; set; }
        public string SupportURL { get; set; }
        public string ProjectName { get; set; }
        public string Studio { get; set; }
        public string Contact { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string UserMessage { get; set; }
        public string StackTrace { get; set; }
        public FlowErrorStore() { }
    }
}
