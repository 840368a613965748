/*
 * Fetches an event record from a web service and deserializes it into LTEvent. GetEvent sends one
 * GET request with query parameters and fixed headers, keeps the raw XML in rawEventXml and
 * returns the parsed object, or null when a WebException occurs. The Field, Fields, FieldTypes and
 * DataDictionary classes map a field-definition XML layout for XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using NLog;

namespace Flow.Controller.Project
{
    public class LTController
    {
        public string rawEventXml { get; set; }
        public string AccessToken { get; set; }
        public string ApiRoot { get; set; }
        public Dictionary<string, string> dataFields { get; set; }

        GetProjectResults ProjectResult { get; set; }

        public FlowController FlowController { get; set; }

        private static Logger logger = LogManager.GetCurrentClassLogger();


        public LTController(FlowController fc)
        {
            this.FlowController = fc;
        }

        public LTEvent GetEvent(string apo, string eventid)
        {
            logger.Info("Get Project Data");

            // The base address comes from the LTEventsUrl setting. The apo and eventid values fill
            // apoTag and eventRefId, and the remaining query values are fixed.
            HttpWebRequest eventrequest = (HttpWebRequest)WebRequest.Create(Flow.Properties.Settings.Default.LTEventsUrl + "?apoTag=" + apo + "&eventRefId=" + eventid +"&requiredFields=teacher,grade&fileName=downloadedByExternalSystem&docStyle=FLOW");
            eventrequest.AllowAutoRedirect = true;
            eventrequest.Method = "GET";
            eventrequest.Headers["X-LTCallingUser"] = "FLOW";
            eventrequest.Headers["x-apigw-api-id"] = "YOUR_API_ID";
            eventrequest.Headers["authGroup"] = "YOUR_AUTH_GROUP";
            eventrequest.Headers["authToken"] = "YOUR_AUTH_TOKEN";

            // Timeout and ReadWriteTimeout are each 1,000,000 ms, about 16.7 minutes;
            // ContinueTimeout waits 1 s for a 100-Continue reply.
            eventrequest.Timeout = 1000000;
            eventrequest.ReadWriteTimeout = 1000000;
            eventrequest.ContinueTimeout = 1000;

            string readresult = "";

            try
            {
                using (WebResponse webresponse = eventrequest.GetResponse())
                {
                    using (System.IO.Stream dataStream = webresponse.GetResponseStream())
                    {
                        // Open the stream using a StreamReader for easy access.
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(dataStream))
                        {
                            // Read the content.
                            readresult = reader.ReadToEnd();

                        }

                    }
                }
            }
            catch (WebException)
            {
                // Any WebException, including an HTTP error status or a timeout, yields null, and
                // rawEventXml keeps its previous value.
                return null;
            }

            LTEvent result = null;

            // Stored before parsing, so the raw text stays available even if Deserialize throws on
            // malformed XML.
            rawEventXml = readresult;

            XmlSerializer serializer = new XmlSerializer(typeof(LTEvent));

            using (System.IO.StringReader reader = new System.IO.StringReader(readresult))
            {
                result = (LTEvent)serializer.Deserialize(reader);
            }


            return result;
        }
    }

    /// <summary>
    /// XmlRoot applies only when this type is the document root; when nested, its element name
    /// comes from the owning property. Required is read as an xs:boolean, and absent elements leave
    /// defaults such as false and 0.
    /// </summary>
    [XmlRoot(ElementName = "Field")]
    public class Field
    {
        [XmlElement(ElementName = "FieldName")]
        public string FieldName { get; set; }
        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }
        [XmlElement(ElementName = "Required")]
        public bool Required { get; set; }
        [XmlElement(ElementName = "MinimumLength")]
        public int MinimumLength { get; set; }
        [XmlElement(ElementName = "MaximumLength")]
        public int MaximumLength { get; set; }
    }

    [XmlRoot(ElementName = "Fields")]
    public class Fields
    {
        /// <summary>
        /// Because XmlElement is placed on a list, each Field element sits directly inside Fields
        /// with no extra wrapper; DataDictionary's FieldTypes list works the same way.
        /// </summary>
        [XmlElement(ElementName = "Field")]
        public List<Field> Field { get; set; }
    }

    [XmlRoot(ElementName = "FieldTypes")]
    public class FieldTypes
    {
        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }
        [XmlElement(ElementName = "Required")]
        public bool Required { get; set; }
        [XmlElement(ElementName = "Fields")]
        public Fields Fields { get; set; }
    }

    [XmlRoot(ElementName = "DataDictionary")]
    public class DataDictionary
    {
        [XmlElement(ElementName = "FieldTypes")]
        public List<FieldTypes> FieldTypes { get; set; }
    }


}
