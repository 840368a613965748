using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Flow.Lib.Helpers;
using Flow.Lib.Preferences;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using NetServ.Net.Json;
using NLog;

namespace Flow.Lib.NordaTia
{
    /// <summary>
    /// Sends an order to the lab (NordaTia) as one zip package, or saves the package in a folder.
    /// </summary>
    public static class NordaTiaUtil
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Packs the order as a zip: project.xml (the project and subject records), order.xml (the
        /// order, with the customer's info, the shipping info and the elements of the ordered
        /// images added to its root, and the options as JSON text) and the image files under their
        /// archive names. With saveOrderExportPath the zip is saved there as
        /// "project_orderid.zip"; otherwise it is kept in the lab order queue folder (the temp folder
        /// when none is set) and posted to the lab's order submission address with the lab catalog
        /// account, and a failed post throws. The order id is labOrderID, or
        /// a new one; it is returned and handed to orderSubmitted.
        /// </summary>
        public static string SubmitOrder(
            List<ZipFileMapping> imageFiles,
            XDocument projectData,
            XDocument orderDocument,
            XElement customerInfo,
            UploadPreferences uploadPreferences,
            ApplicationPreferences applicationPreferences,
            string saveOrderExportPath,
            string projectName,
            string labOrderID,
            NotificationProgressInfo progressInfo,
            XElement shippingInfo,
            JsonArray orderOptions,
            List<KeyValuePair<ZipFileMapping, XElement>> orderedImages,
            Action<string> orderSubmitted)
        {
            var orderID = string.IsNullOrEmpty(labOrderID) ? "2" + TicketGenerator.GenerateNumericTicketString(6).Trim() : labOrderID;

            var order = new XDocument(orderDocument);
            if (order.Root == null) order.Add(new XElement("Order"));
            order.Root.SetAttributeValue("id", orderID);
            if (customerInfo != null) order.Root.Add(new XElement(customerInfo));
            if (shippingInfo != null) order.Root.Add(new XElement(shippingInfo));
            var files = new List<ZipFileMapping>(imageFiles ?? new List<ZipFileMapping>());
            if (orderedImages != null)
            {
                foreach (var orderedImage in orderedImages)
                {
                    files.Add(orderedImage.Key);
                    if (orderedImage.Value != null) order.Root.Add(new XElement(orderedImage.Value));
                }
            }
            if (orderOptions != null && orderOptions.Count > 0)
            {
                var writer = new JsonWriter();
                orderOptions.Write(writer);
                order.Root.Add(new XElement("Options", writer.ToString()));
            }

            var fileName = FileSafe(projectName) + "_" + orderID + ".zip";
            var saving = !string.IsNullOrEmpty(saveOrderExportPath);
            var queue = applicationPreferences == null ? null : applicationPreferences.LabOrderQueueDirectory;
            var folder = saving ? saveOrderExportPath : (string.IsNullOrEmpty(queue) ? FlowContext.FlowTempDirPath : queue);
            Directory.CreateDirectory(folder);
            var zipPath = Path.Combine(folder, fileName);
            if (progressInfo != null) progressInfo.Update("Packing order " + orderID);
            WritePackage(zipPath, projectData, order, files);

            if (!saving)
            {
                var url = uploadPreferences.OrderSubmission.NordaTiaOrderSubmissionUrl;
                if (progressInfo != null) progressInfo.Update("Sending order " + orderID);
                logger.Info("Posting order {0} to {1}", orderID, url);
                using (var client = new WebClient())
                {
                    var account = uploadPreferences.CatalogRequest;
                    if (account != null && !string.IsNullOrEmpty(account.GetCatalogUsername))
                        client.Credentials = new NetworkCredential(account.GetCatalogUsername, account.GetCatalogPassword);
                    client.Headers[HttpRequestHeader.ContentType] = "application/zip";
                    client.Headers["Content-Disposition"] = "attachment; filename=\"" + fileName + "\"";
                    client.UploadFile(url, "POST", zipPath);
                }
            }

            if (orderSubmitted != null) orderSubmitted(orderID);
            return orderID;
        }

        private static void WritePackage(string zipPath, XDocument projectData, XDocument order, IEnumerable<ZipFileMapping> files)
        {
            using (var zip = new ZipOutputStream(File.Create(zipPath)))
            {
                AddText(zip, "project.xml", projectData == null ? "" : projectData.ToString());
                AddText(zip, "order.xml", order.ToString());
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var file in files.Where(f => f != null && f.SourceFile.Exists && names.Add(f.DestinationFileName)))
                {
                    zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(file.DestinationFileName)) { DateTime = file.SourceFile.LastWriteTime });
                    using (var source = file.SourceFile.OpenRead())
                        StreamUtils.Copy(source, zip, new byte[4096]);
                    zip.CloseEntry();
                }
            }
        }

        private static void AddText(ZipOutputStream zip, string name, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            zip.PutNextEntry(new ZipEntry(name) { DateTime = DateTime.Now });
            zip.Write(bytes, 0, bytes.Length);
            zip.CloseEntry();
        }

        private static string FileSafe(string name)
        {
            if (string.IsNullOrEmpty(name)) return "order";
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
