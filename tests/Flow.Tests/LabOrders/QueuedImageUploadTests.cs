using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.LabOrders
{
    /// <summary>
    /// A queued image of an online order (SubmitOnlineOrderDataNew) goes to the image service as
    /// the direct upload sends it: the service checks the body against its x-iq-etag.
    /// </summary>
    [Collection("Schema")]
    public class QueuedImageUploadTests
    {
        public QueuedImageUploadTests()
        {
            WpfStandIns.Register();
        }

        [Fact]
        public void QueuedOnlineOrderImageCarriesTheEtagOfItsBody()
        {
            FlowMasterDataContext fmdc = SchemaBed.Master;
            string oldQueue = fmdc.PreferenceManager.Application.LabOrderQueueDirectory;
            fmdc.PreferenceManager.Application.LabOrderQueueDirectory = TestFolders.NewFolder();
            OrderUploadHistory row = new OrderUploadHistory { IsImageUpload = true, ProjectName = "Spring", CreateDate = DateTime.Now };
            fmdc.OrderUploadHistories.InsertOnSubmit(row);
            fmdc.SubmitChanges();
            using (EtagCheckingService service = new EtagCheckingService())
            {
                try
                {
                    string dir = Directory.CreateDirectory(Path.Combine(fmdc.PreferenceManager.Application.LabOrderQueueDirectory, "ImageUpload_" + row.OrderUploadHistoryID)).FullName;
                    File.WriteAllBytes(Path.Combine(dir, "a.jpg"), new byte[] { 1, 2, 3, 4 });
                    ImageUploadJob job = new ImageUploadJob();
                    ImageUploadItem item = new ImageUploadItem { Url = service.Root + "/img/a.jpg", ImageName = "a.jpg", Method = "PUT", Username = "studio", Password = "pw" };
                    item.HttpHeaders.Add(new ImageUploadHeader("x-iq-etag-orig", "0123"));
                    job.images.Add(item);
                    using (StreamWriter sw = new StreamWriter(Path.Combine(dir, "JobInfo.xml")))
                        new XmlSerializer(typeof(ImageUploadJob)).Serialize(sw, job);

                    Assert.Equal(1, new LabOrderQueue(fmdc, null).SendReadyJobs());

                    Assert.Equal(new byte[] { 1, 2, 3, 4 }, service.Stored["/img/a.jpg"]);
                    Assert.NotNull(row.UploadDate);
                }
                finally
                {
                    fmdc.OrderUploadHistories.DeleteOnSubmit(row);
                    fmdc.SubmitChanges();
                    fmdc.PreferenceManager.Application.LabOrderQueueDirectory = oldQueue;
                }
            }
        }

        /// <summary>
        /// Stands in on 127.0.0.1 for the order image service: a PUT whose x-iq-etag is the MD5 of
        /// its body (lower-case hex) is stored under its path; others are refused.
        /// </summary>
        sealed class EtagCheckingService : LoopbackHttpService
        {
            public readonly Dictionary<string, byte[]> Stored = new Dictionary<string, byte[]>();

            protected override void Handle(HttpListenerContext ctx)
            {
                MemoryStream body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                string etag;
                using (MD5 md5 = MD5.Create())
                    etag = BitConverter.ToString(md5.ComputeHash(body.ToArray())).Replace("-", "").ToLower();
                if (ctx.Request.HttpMethod == "PUT" && ctx.Request.Headers["x-iq-etag"] == etag)
                {
                    lock (Stored)
                        Stored[ctx.Request.Url.AbsolutePath] = body.ToArray();
                    ctx.Response.StatusCode = 201;
                }
                else
                {
                    ctx.Response.StatusCode = 412;
                }
            }
        }
    }
}
