/*
 * Gets an OAuth token with a password grant and uses it to fetch one job's details as JSON. Login
 * posts form-encoded credentials and turns the reply into a clsSalesforceLoginResponse. Its
 * access_token is meant to be passed as Token to GetJobInfo_LTUC or GetJobInfo_LTPD. Both lookups
 * send a GET for a job number and deserialize the body into clsSalesforceGetJobResponse. The
 * lookups return null on any exception, while Login shows the error and rethrows it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Collections.Generic;

namespace Flow.Controller.Project
{
    class SalesForceController : object
    {
        public SalesForceController()
        {

        }

        public clsSalesforceGetJobResponse GetJobInfo_LTUC(string jobNumber, string sfURL, string Token)
        {
            if (sfURL.Contains("qa") || sfURL.Contains("test"))
            {
                // A null job number is sent as an empty value; escaping turns "12 34" into
                // "12%2034" so spaces or '&' cannot break the query.
                sfURL = Flow.Properties.Settings.Default.LTSubjectsQaUrl + "?jobNumber=" + Uri.EscapeDataString(jobNumber ?? string.Empty);
            }
            else
                sfURL = Flow.Properties.Settings.Default.LTSubjectsUrl + "?jobNumber=" + Uri.EscapeDataString(jobNumber ?? string.Empty);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(sfURL);

            if (webRequest != null)
            {
                webRequest.Method = "GET";
                // This is set on the ServicePoint, so it also applies to other requests that share
                // the service point for this host.
                webRequest.ServicePoint.Expect100Continue = false;
                // 20000 ms is 20 seconds; a timeout throws a WebException, which the catch below
                // turns into a null return.
                webRequest.Timeout = 20000;

                string username = Flow.Properties.Settings.Default.LTSubjectsUser;
                string password = Flow.Properties.Settings.Default.LTSubjectsPassword;

                // Three kinds of credential are supplied together: network credentials from
                // settings, client id and secret headers, and the caller's bearer token.
                webRequest.Credentials = new NetworkCredential(username, password);

                webRequest.Headers.Add("client_id", Flow.Properties.Settings.Default.LTSubjectsClientId);
                webRequest.Headers.Add("client_secret", Flow.Properties.Settings.Default.LTSubjectsClientSecret);
                webRequest.Headers.Add("Authorization", "Bearer " +Token);
                webRequest.ContentType = "text/xml";
            }

            // This default instance is what callers get if the server answers with a non-200
            // success code without throwing; all its fields are then empty or default.
            clsSalesforceGetJobResponse jobResult = new clsSalesforceGetJobResponse(); 

            try
            {
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (StreamReader responseReader = new StreamReader(webResponse.GetResponseStream()))
                        {
                            // this will receive the body of the response
                            string json = responseReader.ReadToEnd();

                           
                            // Raising MaxJsonLength to Int32.MaxValue lifts the serializer's
                            // default size limit, so a large job body does not make
                            // deserialization throw.
                            var jsSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                            jobResult = jsSerializer.Deserialize<clsSalesforceGetJobResponse>(json);
                        }
                    }
                }
                // Returns here only when no exception occurred; callers must tell apart a filled
                // object, an empty default object and null.
                return jobResult;
            }
            catch(Exception ex)
            {
                var temp = "job not found" + ex.Message;
                return null;
            }
        }

        public clsSalesforceGetJobResponse GetJobInfo_LTPD(string jobNumber, string sfURL, string Token)
        {
            sfURL = sfURL + "/services/apexrest/jobinfo?jobNumber=" + Uri.EscapeDataString(jobNumber ?? string.Empty);
            
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(sfURL);

            if (webRequest != null)
            {
                webRequest.Method = "GET";
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.Timeout = 20000;
                
                webRequest.Headers.Add("Authorization", "Bearer " + Token);
                webRequest.ContentType = "text/xml";
            }

            // As in the LTUC variant, a non-200 success response leaves this empty object as the
            // result, and any exception yields null.
            clsSalesforceGetJobResponse jobResult = new clsSalesforceGetJobResponse(); 

            try
            {
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (StreamReader responseReader = new StreamReader(webResponse.GetResponseStream()))
                        {
                            // this will receive the body of the response
                            string json = responseReader.ReadToEnd();
                            
                            var jsSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                            jobResult = jsSerializer.Deserialize<clsSalesforceGetJobResponse>(json);
                        }
                    }
                }
                return jobResult;
            }
            catch(Exception ex)
            {
                var temp = "job not found" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// The password and accessToken are joined into one password value, e.g. "pw" + "TOK"
        /// becomes "pwTOK". A null accessToken leaves the password alone.
        /// </summary>
        public clsSalesforceLoginResponse Login(string URL, string Key, string secret, string userName, string password, string accessToken)
        {
            // Sets the process-wide protocol list, so it affects every later HttpWebRequest,
            // including the GetJobInfo calls made after login.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Build the login request data
            StringBuilder sb = new StringBuilder();
            // Each value is escaped so characters like '&' or '=' inside a secret cannot split or
            // add form fields.
            sb.AppendFormat("grant_type=password&client_id={0}&client_secret={1}&username={2}&password={3}",
                Uri.EscapeDataString(Key ?? string.Empty),
                Uri.EscapeDataString(secret ?? string.Empty),
                Uri.EscapeDataString(userName ?? string.Empty),
                Uri.EscapeDataString(password + accessToken));

            clsSalesforceLoginResponse loginResult = new clsSalesforceLoginResponse();

            try
            {
                // Build the web request
                HttpWebRequest webRequest = WebRequest.Create(URL) as HttpWebRequest;
                if (webRequest != null)
                {
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength must be the UTF-8 byte count, not the character count; "é" is
                    // one character but two bytes.
                    byte[] body = Encoding.UTF8.GetBytes(sb.ToString());
                    webRequest.ContentLength = body.Length;
                    // The request stream is disposed before GetResponse is called, so the whole
                    // body has been written before the reply is read.
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(body, 0, body.Length);
                    }
                    // Send the web request for login
                    using (HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse)
                    {
                        // Make sure we get a 200-OK response
                        if (webResponse.StatusCode == HttpStatusCode.OK)
                        {
                            // setup the response reader
                            using (StreamReader responseReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                // this will receive the body of the response
                                string json = responseReader.ReadToEnd();

                                var jsSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                                loginResult = jsSerializer.Deserialize<clsSalesforceLoginResponse>(json);
                            }
                        }
                    }
                }
                // If the status is not 200 or the request could not be made as an HttpWebRequest,
                // the empty default object is returned instead of a token.
                return loginResult;
            }
            catch(Exception ex)
            {
                // The error is shown to the user and then rethrown with its stack intact, so
                // callers still have to handle the failure.
                MessageBox.Show(ex.Message);
                throw;
            }
        }
    }

    #region Get_Job_response_supportclasses

    /// <summary>
    /// Holds one entry of the job response's photographer list. PhotographyDate is a non-nullable
    /// DateTime, so if the JSON leaves it out it stays at DateTime.MinValue.
    /// </summary>
    public class Photographer
    {
        public string Status { get; set; }
        public DateTime PhotographyDate { get; set; }
        public string PhotographerRole { get; set; }
        public string PhotographerNumber { get; set; }
        public string PhotographerName { get; set; }
        public bool IsPrimary { get; set; }
    }

    /// <summary>
    /// Deserialization target for the job lookup; property names must match the JSON keys, and keys
    /// with no match leave the property at its default. The object-typed members accept any JSON
    /// value, such as null, a string or a nested object.
    /// </summary>
    public class clsSalesforceGetJobResponse
    {
        public string Year { get; set; }
        public object WallCompositeDesign { get; set; }
        public string StartDate { get; set; }
        public string StaffIdDesign { get; set; }
        public string ShootingType { get; set; }
        public string ShippingStreet { get; set; }
        public string ShippingState { get; set; }
        public string ShippingPostalCode { get; set; }
        public string ShippingCity { get; set; }
        public string SalesTaxInfo { get; set; }
        public string RecordType { get; set; }
        public string ProgramType { get; set; }
        /// <summary>
        /// The lowercase name is what links this list to the JSON key; renaming it would leave the
        /// list null after deserialization.
        /// </summary>
        public List<Photographer> photographer { get; set; }
        public string LIDNumber { get; set; }
        public string JobNumber { get; set; }
        public bool IsDateRange { get; set; }
        public string InsertCode { get; set; }
        public string GroupDesign { get; set; }
        public string GraduateGroupDesign { get; set; }
        public string GradFolioDesign { get; set; }
        public bool GetsYearbookCD { get; set; }
        public bool GetsWallComposite { get; set; }
        public bool GetsStaffImageCD { get; set; }
        public bool GetsStaffIDBadge { get; set; }
        public bool GetsSmileSafeCards { get; set; }
        public bool GetsGroup { get; set; }
        public bool GetsGradFolio { get; set; }
        public bool GetsExtraGroup { get; set; }
        public bool GetsComposite { get; set; }
        public bool GetsColorPortraitStickers { get; set; }
        /// <summary>
        /// Nullable, so a missing or null enrollment stays null rather than becoming 0.
        /// </summary>
        public int? Enrollment { get; set; }
        public object EndDate { get; set; }
        public string District { get; set; }
        public object CompositeDesign { get; set; }
        public string ClientCode { get; set; }
        public string CenterNumber { get; set; }
        public string CenterName { get; set; }
        public string BackgroundDescription { get; set; }
        public string LID { get; set; }
        public string Job { get; set; }
        public string ProjectType { get; set; }
        /// <summary>
        /// Each element is kept as whatever untyped value the serializer builds, so callers must
        /// cast or inspect it.
        /// </summary>
        public List<object> Subjects { get; set; }
    }
    #endregion

    /// <summary>
    /// The snake_case names match the keys of the OAuth token response; access_token is the value
    /// to pass as Token to the job lookups.
    /// </summary>
    public class clsSalesforceLoginResponse
    {
        public string access_token { get; set; }
        public string instance_url { get; set; }
        public string id { get; set; }
        public string token_type { get; set; }
        public string issued_at { get; set; }
        public string signature { get; set; }
    }
}
