/*
 * Fetches catalog data from a remote service over HTTP and turns it into JSON arrays, JSON objects
 * or XML documents, and into NordaTiaCatalogListing records. The JSON fetchers log the address,
 * send basic credentials with a fixed set of custom headers and read the whole body before
 * parsing. GetNordaTiaJsonDocument is the one that the catalog, product-group and product helpers
 * call. Catalog listings can be built from either XML elements or JSON objects, with defaults for
 * missing fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Net;
using System.IO;
using System.Collections.Generic;
using NetServ.Net.Json;

namespace Flow.Lib.Helpers.NordaTia
{
    public static class NordaTiaUtility
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fetches uri with a 10 second timeout and parses the body as XML. Errors from the request
        /// or from the XML load reach the caller.
        /// </summary>
        public static XDocument GetNordaTiaDocument(string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Timeout = 10000;
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream s = response.GetResponseStream();
            XDocument doc = XDocument.Load(new XmlTextReader(s));
            s.Close();
            response.Close();
            return doc;

        }

        /// <summary>
        /// Fetches uri with basic credentials and the shared custom headers, where the user header
        /// repeats uname. It parses the body as a JSON object and returns that object's nodeName
        /// array. A missing key, a non-array value or an empty array all give null, because the
        /// cast and count failures are swallowed. A body that is not an object throws from the
        /// parser.
        /// </summary>
        public static JsonArray GetNordaTiaJsonDocumentOld(string uri, string nodeName, string uname, string pword)
        {
            logger.Info("v " +  uri);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
           
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(uname, pword);
            request.Headers.Add("x-iq-token", "YOUR_NORDATIA_TOKEN");
            request.Headers.Add("x-iq-response-details", "fullNested");
            request.Headers.Add("x-iq-user", uname);
            request.Timeout = 10000;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                throw ex;
            }
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string text = sr.ReadToEnd();
            sr.Close();
            JsonParser p = new JsonParser(new StringReader(text), true);
            p.NextToken();
            JsonObject json = p.ParseObject();
            JsonArray groups = null;
            try
            {
                if (((JsonArray)json[nodeName]).Count > 0)
                {
                    groups = (JsonArray)json[nodeName];
                }
            }
            catch { }
            response.Close();
            return groups;
        }

        /// <summary>
        /// Works like the old version, but it also saves the raw body to nodeName_json.txt in the
        /// Flow temp folder and accepts a top-level array, which it returns whole without looking
        /// at nodeName.
        /// </summary>
        public static JsonArray GetNordaTiaJsonDocumentNew(string uri, string nodeName, string uname, string pword)
        {
            logger.Info("w " + uri);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(uname, pword);
            request.Headers.Add("x-iq-token", "YOUR_NORDATIA_TOKEN");
            request.Headers.Add("x-iq-response-details", "fullNested");
            request.Headers.Add("x-iq-user", uname);
            request.Timeout = 10000;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                throw ex;
            }
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string text = sr.ReadToEnd();
            File.WriteAllText(Path.Combine(FlowContext.FlowTempDirPath, nodeName + "_json.txt"), text);
            JsonParser p = new JsonParser(new StringReader(text), true);
            sr.Close();
            JsonArray groups = null;
            JsonParser.TokenType firstToken = p.NextToken();
            if (firstToken == JsonParser.TokenType.ArrayBegin)
            {
                groups = p.ParseArray();

            }
            else if (firstToken == JsonParser.TokenType.ObjectBegin)
            {
                // Starts a new parser on the same text and reads its first token again, reaching
                // the same position as the first parser before ParseObject.
                // GetNordaTiaJsonDocument skips this step and parses directly.
                p = new JsonParser(new StringReader(text), true);
                p.NextToken();
                JsonObject json = p.ParseObject();
                try
                {
                    if (((JsonArray)json[nodeName]).Count > 0)
                    {
                        groups = (JsonArray)json[nodeName];
                    }
                }
                catch { }
            }
            response.Close();
            return groups;
        }

        /// <summary>
        /// Same contract as GetNordaTiaJsonDocumentNew, but it reads the first token only once and
        /// uses a longer 30 second timeout. A body that starts with neither an array nor an object
        /// yields null.
        /// </summary>
        public static JsonArray GetNordaTiaJsonDocument(string uri, string nodeName, string uname, string pword)
        {
            logger.Info("x " + uri);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(uname, pword);
            request.Headers.Add("x-iq-token", "YOUR_NORDATIA_TOKEN");
            request.Headers.Add("x-iq-response-details", "fullNested");
            request.Headers.Add("x-iq-user", uname);
            request.Timeout = 30000;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                throw ex;
            }
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string text = sr.ReadToEnd();
            // Each call overwrites the saved copy for this nodeName, so only the latest body for
            // catalogs, productGroups, product or products stays on disk.
            File.WriteAllText(Path.Combine(FlowContext.FlowTempDirPath, nodeName + "_json.txt"), text);
            JsonParser p = new JsonParser(new StringReader(text), true);
            sr.Close();
            JsonArray groups = null;
            JsonParser.TokenType firstToken = p.NextToken();
            if (firstToken == JsonParser.TokenType.ArrayBegin)
            {
                groups = p.ParseArray();

            }
            else if (firstToken == JsonParser.TokenType.ObjectBegin)
            {
                JsonObject json = p.ParseObject();
                try
                {
                    // An empty array is treated like a missing one, so null is returned.
                    if (((JsonArray)json[nodeName]).Count > 0)
                    {
                        groups = (JsonArray)json[nodeName];
                    }
                }
                catch { }
            }
            p.Close();
            response.Close();
            return groups;
        }

        /// <summary>
        /// Fetches a single resource with a 20 second timeout and returns the whole body as a JSON
        /// object. It closes the response before parsing, does not pick a node and does not catch
        /// request or parse failures.
        /// </summary>
        public static JsonObject GetNordaTiaJsonResource(string uri, string uname, string pword)
        {
            logger.Info("y " + uri);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(uname, pword);
            request.Headers.Add("x-iq-token", "YOUR_NORDATIA_TOKEN");
            request.Headers.Add("x-iq-response-details", "fullNested");
            request.Headers.Add("x-iq-user", uname);
            request.Timeout = 20000;
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string text = sr.ReadToEnd();
            sr.Close();
            response.Close();
            JsonParser resouceparser = new JsonParser(new StringReader(text), true);
            resouceparser.NextToken();
            return resouceparser.ParseObject();
        }


        /// <summary>
        /// Returns null, not an empty collection, when the server's catalogs array is missing or
        /// empty. Otherwise it returns one listing per element, in server order. Each element must
        /// be a JSON object or the cast throws, and web errors reach the caller.
        /// </summary>
        public static Collection<NordaTiaCatalogListing> GetNordaTiaCatalogListFromJsonServer(string uri, string uname, string pword)
        {
            Collection<NordaTiaCatalogListing> results = new Collection<NordaTiaCatalogListing>();
            JsonArray catalogs = null;
            try
            {
                catalogs = GetNordaTiaJsonDocument(uri, "catalogs", uname, pword);
            }
            catch (WebException ex)
            {
                throw ex;
            }
            if (catalogs == null)
            {
                return null;
            }
            else
            {
                foreach (JsonObject jo in catalogs)
                {
                    results.Add(ReadJsonCatalogListing(jo));
                }
                return results;
            }
        }

        /// <summary>
        /// Builds a listing from an XML catalog element, and the pk attribute is required. The
        /// label comes from label, falls back to title, and is otherwise empty. lastModified,
        /// internalLabID and type default to empty strings. The resource URL, option groups and
        /// retired flag are left empty, null and false.
        /// </summary>
        public static NordaTiaCatalogListing ReadCatalogListing(XElement catalogDef)
        {
            int pk = (int)catalogDef.Attribute("pk");
            string label = "";
            string modifydat = "";
            string sku = "";
            string type = "";

            if(catalogDef.Attribute("label") != null)
                 {
                label = catalogDef.Attribute("label").NormalizeXAttribute();
            }
            else if (catalogDef.Attribute("title") != null)
            {
                label = catalogDef.Attribute("title").NormalizeXAttribute();
            }

            if (catalogDef.Attribute("lastModified") != null)
            {
                modifydat = catalogDef.Attribute("lastModified").NormalizeXAttribute();
            }
            if (catalogDef.Attribute("internalLabID") != null)
            {
                sku = catalogDef.Attribute("internalLabID").NormalizeXAttribute();
            }
            if (catalogDef.Attribute("type") != null)
            {
                type = catalogDef.Attribute("type").NormalizeXAttribute();
            }
            return new NordaTiaCatalogListing(label, pk, modifydat, "", sku, null, false, type);
        }

        /// <summary>
        /// Builds a listing from a JSON catalog object; id (a number) and name (a string) are
        /// required. lastModified falls back to 1/1/2000 when it is absent or JSON null. resource,
        /// internalLabID and type default to empty and must be strings when present. The mere
        /// presence of retiredOn marks the listing retired, whatever its value.
        /// </summary>
        public static NordaTiaCatalogListing ReadJsonCatalogListing(JsonObject catalogDef)
        {
            string modifydat = "1/1/2000";
            string resUrl = "";
            string sku = "";
            bool retired = false;
            string type = "";
            JsonArray optiongroups = null;

            int pk = System.Convert.ToInt32(((JsonNumber)catalogDef["id"]).Value);
            string label = ((JsonString)catalogDef["name"]).Value;

            if (catalogDef.Keys.Contains("lastModified") && ((System.Collections.Generic.Dictionary<string, NetServ.Net.Json.IJsonType>)catalogDef)["lastModified"].GetType() != typeof(NetServ.Net.Json.JsonNull))
            {
                modifydat = ((JsonString)catalogDef["lastModified"]).Value;
            }
            if (catalogDef.Keys.Contains("resource"))
            {
                resUrl = ((JsonString)catalogDef["resource"]).Value;
            }
            if (catalogDef.Keys.Contains("optionGroups"))
            {
                optiongroups = (JsonArray)catalogDef["optionGroups"];
            }
            if (catalogDef.Keys.Contains("internalLabID"))
            {
                sku = ((JsonString)catalogDef["internalLabID"]).Value;
            }
            if (catalogDef.Keys.Contains("retiredOn"))
            {
                retired = true;
            }
            if (catalogDef.Keys.Contains("type"))
            {
                type = ((JsonString)catalogDef["type"]).Value;
            }
            return new NordaTiaCatalogListing(label, pk, modifydat, resUrl, sku, optiongroups, retired, type);
        }

        /// <summary>
        /// The address is uri + "dump/" + the ID with no separator added, so uri must end in a
        /// slash: "cat/" and 12 give "cat/dump/12".
        /// </summary>
        public static JsonArray GetNordaTiaCatalogFromJsonServer(string uri, int catalogID, string uname, string pword)
        {
            return GetNordaTiaJsonDocument(uri + "dump/" + catalogID.ToString(), "productGroups", uname, pword);
        }

        public static JsonArray GetNordaTiaProductGroupsFromJsonServer(string uri, string uname, string pword)
        {
            return GetNordaTiaJsonDocument(uri, "productGroups", uname, pword);
        }

        /// <summary>
        /// Here a slash is inserted, so "prod" and 12 give "prod/12/productgroup", and the array is
        /// read from the product key.
        /// </summary>
        public static JsonArray GetNordaTiaProductFromJsonServer(string uri, int catalogID, string uname, string pword)
        {
            return GetNordaTiaJsonDocument(uri + "/" + catalogID.ToString() + "/productgroup", "product", uname, pword);
        }

        public static JsonArray GetNordaTiaProductFromJsonServer(string uri, string uname, string pword)
        {
            return GetNordaTiaJsonDocument(uri, "products", uname, pword);
        }

        /// <summary>
        /// Passes straight through to GetNordaTiaJsonResource.
        /// </summary>
        public static JsonObject GetNordaTiaResourceFromJsonServer(string uri, string uname, string pword)
        {
            return GetNordaTiaJsonResource(uri, uname, pword);
        }

    }

    /// <summary>
    /// A catalog offered for import. The full constructor marks it for import by default, while the
    /// parameterless one leaves every property at its default, so IsMarkedForImport is false.
    /// </summary>
    public class NordaTiaCatalogListing
    {
        public int PrimaryKey { get; private set; }
        public string Label { get; private set; }
        public bool IsMarkedForImport { get; set; }
        public string ModifyDate { get; private set; }
        public string ResourceURL { get; private set; }
        public string SKU { get; private set; }
        public bool isDeleted { get; private set; }
        public string Type { get; private set; }
        public JsonArray OptionGroups { get; private set; }
        public NordaTiaCatalogListing() { }


        public NordaTiaCatalogListing(string label, int pk, string modifyDate, string resourceURL, string sku, JsonArray optionGroups, bool retired, string type)
        {
            this.Label = label;
            this.PrimaryKey = pk;
            this.IsMarkedForImport = true;
            this.ModifyDate = modifyDate;
            this.ResourceURL = resourceURL;
            this.OptionGroups = optionGroups;
            this.Type = type;
            this.isDeleted = retired;
            this.SKU = sku;
        }
    }
}
