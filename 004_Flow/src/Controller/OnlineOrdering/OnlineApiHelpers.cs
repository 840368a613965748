/*
 * Wraps the HTTP calls made to an online ordering service, plus image and stream helpers used
 * alongside them. GetJson sends a POST carrying the API key header, retries while the request
 * cannot be built or sent, and turns the reply text into a JsonObject. PutToUri and PostToUri make
 * credentialed requests and reduce the outcome to a status code. The static helpers scale images,
 * convert crop fractions into pixel rectangles and read whole streams; none of them touches
 * instance state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using NetServ.Net.Json;
using System.Net.Mail;
using System.Xml.Schema;
using System.Net.Security;
using NLog;

namespace Flow.Controller.OnlineOrdering
{
    public class OnlineApiHelpers
    {
        /// <summary>
        /// Sent as the JCart-Api-Key header on every GetJson request.
        /// </summary>
        public string apikey { get; set; }
        private static Logger logger = LogManager.GetCurrentClassLogger();

		public OnlineApiHelpers(string _apikey)
        {
            this.apikey = _apikey;
        }

        public JsonObject GetJson(string uri, string postData)
        {
            return GetJson(uri, postData, "application/json");
        }

        /// <summary>
        /// Returns null when the reply is the literal "null", when no attempt could send the body,
        /// or when reading the reply throws.
        /// </summary>
        public JsonObject GetJson(string uri, string postData, string contentType)
        {
			ServicePointManager.Expect100Continue = true; 
            logger.Info("----------------Begin API Call-----------------------");
            logger.Info("URL: "+uri);
            // Bodies of 1048 characters or more are left out of the log.
            if(postData.Length < 1048)
            {
                logger.Info("DATA: " + postData);
            }
            logger.Info("-----------------END API Call------------------------");
            // Each attempt sleeps 100 ms after an exception while creating the request or writing
            // the body, up to 20 attempts.
            for(int i = 0; i < 20; i++)
            {
				try
				{
					HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
					httpWebRequest.Headers.Add("JCart-Api-Key", apikey);
					httpWebRequest.ContentType = contentType;

					// The body is written as ASCII, so for ASCII text the character count equals
					// the byte count declared here.
					httpWebRequest.ContentLength = postData.Length;
					httpWebRequest.Timeout = 120000;

					httpWebRequest.Method = "POST";

					StreamWriter httpRequestStream = new StreamWriter(httpWebRequest.GetRequestStream(), Encoding.ASCII);
					httpRequestStream.Write(postData);
					httpRequestStream.Close();

					// j only advances in the catch, so one failed response read ends this loop.
					for(int j = 0; j < 1; )
                    {
                        try
                        {
                            HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                            StreamReader httpResponseStreamReader = new StreamReader(httpResponse.GetResponseStream());
                            string data = httpResponseStreamReader.ReadToEnd();
                            httpResponseStreamReader.Close();
                            httpResponse.Close();

                            if (data == "null")
                            {
                                return null;
                            }
                            if (data == "true")
                            {
                                // A bare boolean reply is wrapped under "results" so callers
                                // always receive an object.
                                return new JsonObject() { { "results", true } };
                            }

                            if (data == "false")
                            {
                                return new JsonObject() { { "results", false } };
                            }

                            var result = data;
                            if (result.StartsWith("{"))
                            {
                                return new NetServ.Net.Json.JsonParser(new StringReader(data), true).ParseObject();
                            }
                            else if (result.StartsWith("["))
                            {
                                // A top-level array is wrapped under "order", since the method
                                // returns an object.
                                var jsonredult = new NetServ.Net.Json.JsonParser(new StringReader(data), true).ParseArray();
                                return new JsonObject() { { "order", jsonredult } };
                            }
                        }catch(Exception e)
                        {
                            j++;
                            logger.Error("Error posting to gallery: " + e.Message);
                            logger.Info("DATA: "+postData);

                        }
                    }
					// Once the body has been sent, no further outer attempts are made, whatever
					// happened to the reply.
					i = 21;
				}
				catch (Exception e)
				{
					Thread.Sleep(100);
				}
            }
            return null;

        }

		/// <summary>
		/// Sends a credentialed PUT with the user name in the x-iq-user header and returns the HTTP
		/// status.
		/// </summary>
		public HttpStatusCode PutToUri(string uri, string un, string pw)
		{
            logger.Info("q " + uri);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
			httpWebRequest.KeepAlive = false;
			httpWebRequest.Credentials = new NetworkCredential(un, pw);

			httpWebRequest.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
			httpWebRequest.Headers.Add("x-iq-user", un);
			httpWebRequest.Timeout = 30000;
			httpWebRequest.Method = "PUT";
			HttpWebResponse httpResponse;
			try
			{
				httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			}
			catch (WebException we)
			{
				// A WebException whose message mentions 304 maps to NotModified; every other
				// WebException maps to Unauthorized. Other exception types propagate.
				if (we.Message.Contains("304"))
				{
					return HttpStatusCode.NotModified;
				}

				return HttpStatusCode.Unauthorized;
			}
			
			HttpStatusCode res = httpResponse.StatusCode;
			httpResponse.Close();
			return res;
        }

        /// <summary>
        /// Despite its name, this sends a GET; its headers, timeout and error mapping are the same
        /// as PutToUri.
        /// </summary>
        public HttpStatusCode PostToUri(string loginUri, string un, string pw)
        {
            logger.Info("r "+ loginUri);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(loginUri);
            httpWebRequest.KeepAlive = false;
            httpWebRequest.Credentials = new NetworkCredential(un, pw);

            httpWebRequest.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
            httpWebRequest.Headers.Add("x-iq-user", un);
            httpWebRequest.Timeout = 30000;

            httpWebRequest.Method = "GET";
            HttpWebResponse httpResponse;
            try
            {
				httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			}
            catch(WebException we)
			{
                if (we.Message.Contains("304"))
				{
					return HttpStatusCode.NotModified;
				}

				return HttpStatusCode.Unauthorized;
			}
			HttpStatusCode res = httpResponse.StatusCode;
			httpResponse.Close();
			return res;
        }

        /// <summary>
        /// Scales the image so that its longer side becomes iSize, keeping the aspect ratio. The
        /// input image is disposed, so callers must not use it afterwards. For example, 800x600
        /// with iSize 200 gives 200x150.
        /// </summary>
        public static Image resizeImage(Image imgToResize, int iSize)
        {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;
            Size size = new Size(iSize, iSize);
            if (sourceWidth > sourceHeight)
            {
                float nPercentW = ((float)iSize / (float)sourceWidth);
                size.Width = iSize;
                size.Height = System.Convert.ToInt32(sourceHeight * nPercentW);
            }
            // A square source skips both branches and keeps iSize x iSize.
            if (sourceWidth < sourceHeight)
            {
                float nPercentH = ((float)iSize / (float)sourceHeight);
                size.Height = iSize;
                size.Width = System.Convert.ToInt32(sourceWidth * nPercentH);
            }
            float nPercent = 0;
            float nPercentWH = 0;
            float nPercentHW = 0;
            nPercentHW = (float)size.Width / (float)sourceWidth;
            nPercentWH = (float)size.Height / (float)sourceHeight;
            // Picks the smaller of the two scale ratios, so rounding in the sizes above cannot
            // push either side past its target.
            if (nPercentWH < nPercentHW)
                nPercent = nPercentWH;
            else
                nPercent = nPercentHW;

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            // GDI+ cannot create a Graphics on an indexed bitmap, so indexed sources are drawn
            // into 32bpp ARGB instead.
            Bitmap b = new Bitmap(destWidth, destHeight, (imgToResize.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : imgToResize.PixelFormat);
            Graphics g = Graphics.FromImage((Image)b);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();
            imgToResize.Dispose();

            return b;
        }

        /// <summary>
        /// Converts fractional crop values (0..1 of width and height) into a pixel rectangle and
        /// clamps it to the image's right and bottom edges. For 90 and 270 degrees, the rectangle
        /// is remapped into the rotated image's coordinates. Other rotations, including 180, return
        /// it unchanged.
        /// </summary>
        public static System.Windows.Int32Rect getCropArea(Bitmap iSrc, int rotation, double CropL, double CropT, double CropW, double CropH)
        {
            double sourceWidth = iSrc.Width;
            double sourceHeight = iSrc.Height;
            int cropLeft = (int)(CropL * sourceWidth);
            int cropTop = (int)(CropT * sourceHeight);
            int cropWidth = (int)(CropW * sourceWidth);
            int cropHeight = (int)(CropH * sourceHeight);
            if (cropLeft + cropWidth > sourceWidth)
            {
                cropWidth = (int)sourceWidth - cropLeft;
            }
            if (cropTop + cropHeight > sourceHeight)
            {
                cropHeight = (int)sourceHeight - cropTop;
            }
            // Example: a 1000x500 source cropped at 0.1, 0.2, 0.5, 0.4 gives 100, 100, 500, 200.
            // At 90 degrees this becomes (100, 400, 200, 500), and at 270 degrees it becomes (200,
            // 100, 200, 500).
            if (rotation == 90)
            {
                return new System.Windows.Int32Rect(cropTop, (int)sourceWidth - cropLeft - cropWidth, cropHeight, cropWidth);
            }
            if (rotation == 270)
            {
                return new System.Windows.Int32Rect((int)sourceHeight - cropTop - cropHeight, cropLeft, cropHeight, cropWidth);
            }
            return new System.Windows.Int32Rect(cropLeft, cropTop, cropWidth, cropHeight);
        }

        public string EscapeForJson(string s)
        {
            // Backslashes are doubled first, so the backslashes added by the next steps are not
            // doubled again.
            string encoded = s.Replace("\\", "\\\\");
            encoded = encoded.Replace("<", "\\u003c");
            encoded = encoded.Replace(">", "\\u003e");
            encoded = encoded.Replace("\"", "&quot;");
            return encoded;
        }

        /// <summary>
        /// Returns every byte from the start of a seekable stream, whatever its current position,
        /// and restores that position afterwards.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = stream.Position;
            stream.Position = 0;

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;


                    // When the buffer is full, one byte is read ahead to see whether more data
                    // follows. The buffer is doubled only if it does, so a stream of exactly 4096
                    // bytes is returned without any copy.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            // Example: for a 5000-byte stream, 4096 bytes fill the buffer and the
                            // probe byte makes 4097 in an 8192-byte buffer. The next read adds
                            // 903, and the result is trimmed to 5000.
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                stream.Position = originalPosition;
            }
        }

    }
}
