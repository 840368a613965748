using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.LabOrders
{
    /// <summary>
    /// The lab order queue as the uploader works it: the folders orders and uploads leave in the
    /// queue directory, sent to stand-ins of the lab's FTP server and of an image service on this
    /// machine.
    /// </summary>
    [Collection("Schema")]
    public class LabOrderQueueTests
    {
        public LabOrderQueueTests()
        {
            WpfStandIns.Register();
        }

        [Fact]
        public void ReadyLabOrderGoesToTheLabServerDoneLastAndLeavesTheQueue()
        {
            FlowMasterDataContext fmdc = SchemaBed.Master;
            using (LoopbackFtpServer lab = new LoopbackFtpServer("lab", "secret"))
            using (QueueSettings settings = new QueueSettings(fmdc, "ftp://lab:secret@127.0.0.1:" + lab.Port + "/"))
            {
                string ready = Directory.CreateDirectory(Path.Combine(settings.QueueDirectory, "order_4711")).FullName;
                File.WriteAllText(Path.Combine(ready, "JSON_ORDER_4711.txt"), "{\"orderID\":4711}");
                File.WriteAllBytes(Path.Combine(ready, "IMG_0001.jpg"), new byte[] { 1, 2, 3, 4, 5 });
                File.WriteAllText(Path.Combine(ready, "done.txt"), "");
                // Still being written: done.txt is not there yet.
                string writing = Directory.CreateDirectory(Path.Combine(settings.QueueDirectory, "order_4712")).FullName;
                File.WriteAllText(Path.Combine(writing, "JSON_ORDER_4712.txt"), "{}");
                OrderUploadHistory sent = settings.AddRow(new OrderUploadHistory { LabOrderId = "4711", ProjectName = "Spring", CreateDate = DateTime.Now });
                OrderUploadHistory waiting = settings.AddRow(new OrderUploadHistory { LabOrderId = "4712", ProjectName = "Spring", CreateDate = DateTime.Now });

                int count = new LabOrderQueue(fmdc, null).SendReadyJobs();

                Assert.Equal(1, count);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, lab.Files["/order_4711/IMG_0001.jpg"]);
                Assert.Equal("{\"orderID\":4711}", Encoding.UTF8.GetString(lab.Files["/order_4711/JSON_ORDER_4711.txt"]));
                Assert.Equal("/order_4711/done.txt", lab.StoreOrder.Last());
                Assert.DoesNotContain(lab.Files.Keys, k => k.Contains("4712"));
                Assert.NotNull(sent.UploadDate);
                Assert.Null(waiting.UploadDate);
                Assert.False(Directory.Exists(ready));
                Assert.True(Directory.Exists(writing));
            }
        }

        [Fact]
        public void ImageUploadSendsEachImageAndKeepsTheRestWhenOneIsRefused()
        {
            FlowMasterDataContext fmdc = SchemaBed.Master;
            using (ImageService service = new ImageService("studio", "pw"))
            using (QueueSettings settings = new QueueSettings(fmdc, null))
            {
                OrderUploadHistory row = settings.AddRow(new OrderUploadHistory { IsImageUpload = true, ProjectName = "Spring", CreateDate = DateTime.Now });
                string dir = Directory.CreateDirectory(Path.Combine(settings.QueueDirectory, "ImageUpload_" + row.OrderUploadHistoryID)).FullName;
                File.WriteAllBytes(Path.Combine(dir, "a.jpg"), new byte[] { 10, 11, 12 });
                File.WriteAllBytes(Path.Combine(dir, "b.jpg"), new byte[] { 20, 21 });
                ImageUploadJob job = new ImageUploadJob();
                job.images.Add(PutItem(service.Root + "/image/a.jpg", "a.jpg", "pw"));
                job.images.Add(PutItem(service.Root + "/image/b.jpg", "b.jpg", "wrong"));
                using (StreamWriter sw = new StreamWriter(Path.Combine(dir, "JobInfo.xml")))
                    new XmlSerializer(typeof(ImageUploadJob)).Serialize(sw, job);

                Assert.Equal(0, new LabOrderQueue(fmdc, null).SendReadyJobs());

                Assert.Equal(new byte[] { 10, 11, 12 }, service.Stored["/image/a.jpg"]);
                Assert.Equal("studio", service.IqUsers["/image/a.jpg"]);
                Assert.False(service.Stored.ContainsKey("/image/b.jpg"));
                ImageUploadJob left;
                using (StreamReader sr = new StreamReader(Path.Combine(dir, "JobInfo.xml")))
                    left = (ImageUploadJob)new XmlSerializer(typeof(ImageUploadJob)).Deserialize(sr);
                Assert.Equal(new[] { "b.jpg" }, left.images.Select(i => i.ImageName));
                Assert.Null(row.UploadDate);
            }
        }

        static ImageUploadItem PutItem(string url, string name, string password)
        {
            ImageUploadItem item = new ImageUploadItem { Url = url, ImageName = name, Method = "PUT", Username = "studio", Password = password };
            item.HttpHeaders.Add(new ImageUploadHeader("x-iq-user", "studio"));
            return item;
        }

        /// <summary>
        /// A queue directory and lab server address for one test, and the rows it adds; all put
        /// back afterwards.
        /// </summary>
        sealed class QueueSettings : IDisposable
        {
            readonly FlowMasterDataContext fmdc;
            readonly string oldQueue, oldHost;
            readonly List<OrderUploadHistory> rows = new List<OrderUploadHistory>();
            public readonly string QueueDirectory = TestFolders.NewFolder();

            public QueueSettings(FlowMasterDataContext fmdc, string host)
            {
                this.fmdc = fmdc;
                oldQueue = fmdc.PreferenceManager.Application.LabOrderQueueDirectory;
                oldHost = fmdc.PreferenceManager.Upload.ProjectTransfer.HostAddress;
                fmdc.PreferenceManager.Application.LabOrderQueueDirectory = QueueDirectory;
                fmdc.PreferenceManager.Upload.ProjectTransfer.HostAddress = host;
            }

            public OrderUploadHistory AddRow(OrderUploadHistory row)
            {
                fmdc.OrderUploadHistories.InsertOnSubmit(row);
                fmdc.SubmitChanges();
                rows.Add(row);
                return row;
            }

            public void Dispose()
            {
                fmdc.OrderUploadHistories.DeleteAllOnSubmit(rows);
                fmdc.SubmitChanges();
                fmdc.PreferenceManager.Application.LabOrderQueueDirectory = oldQueue;
                fmdc.PreferenceManager.Upload.ProjectTransfer.HostAddress = oldHost;
            }
        }

        /// <summary>
        /// Stands in for an image service on 127.0.0.1: a PUT with the right basic credentials
        /// stores its body under its path; others are refused.
        /// </summary>
        sealed class ImageService : LoopbackHttpService
        {
            readonly string user, password;
            public readonly Dictionary<string, byte[]> Stored = new Dictionary<string, byte[]>();
            public readonly Dictionary<string, string> IqUsers = new Dictionary<string, string>();

            public ImageService(string user, string password)
            {
                this.user = user;
                this.password = password;
            }

            protected override void Handle(HttpListenerContext ctx)
            {
                string auth = ctx.Request.Headers["Authorization"] ?? "";
                string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
                if (ctx.Request.HttpMethod == "PUT" && auth == expected)
                {
                    MemoryStream body = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(body);
                    lock (Stored)
                    {
                        Stored[ctx.Request.Url.AbsolutePath] = body.ToArray();
                        IqUsers[ctx.Request.Url.AbsolutePath] = ctx.Request.Headers["x-iq-user"];
                    }
                    ctx.Response.StatusCode = 201;
                }
                else
                {
                    ctx.Response.StatusCode = 401;
                }
            }
        }
    }
}
