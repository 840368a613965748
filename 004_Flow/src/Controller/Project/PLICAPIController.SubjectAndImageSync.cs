/*
 * Sends local subjects and their images to the SYDEVEX web service and pulls service subjects and
 * photos back into the current Flow project. Image uploads assign photos using the subject's
 * stored SydevexSubjectID, so the subject has to be sent through CreateOrUpdateSYDEVEXSubject
 * first. CreateOrUpdateSYDEVEXImage registers each photo in the project's "Subject Photos" album
 * and returns an ImageUploadJob holding presigned targets; it does not send the file bytes itself.
 * The download methods take a SYDEVEXSubjects list and match service records to local subjects by
 * service ID, or by the value of the template field labelled "Ticket Code". The dataFields map
 * (field label to field ID) and the cached ProjectResult are shared by these methods, and database
 * and UI work is routed through the project's MainDispatcher because much of this code runs off
 * the UI thread.
 */
using Flow.Controls.View.RecordDisplay;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media;
using System.Windows.Threading;
using Rectangle = System.Drawing.Rectangle;
using Image = System.Drawing.Image;
using System.Web.Script.Serialization;
using System.ComponentModel;
using Flow.View.Dialogs;
using System.Web;
using System.Threading;
using Size = System.Drawing.Size;
using Format = System.Drawing.Imaging.PixelFormat;
using System.Windows.Controls;

namespace Flow.Controller.Project
{
  public partial class PLICAPIController
  {
    /// <summary>
    /// Finds or creates the "Subject Photos" album and builds the list of file variants to send for
    /// one SubjectImage. For each variant it then prepares a file in a fresh temp folder and posts
    /// the photo's metadata with its crop, chroma key and photographer fields. Each presigned
    /// target the service returns is added to the returned job. It returns null after showing a
    /// message box if any step throws, and in that case it discards entries it had already queued.
    /// </summary>
    internal ImageUploadJob CreateOrUpdateSYDEVEXImage(FlowProject fp, Subject s, SubjectImage si)
    {
      // Fixed to false here. It is passed to RenderTempImage, and it is the condition that lets
      // the crop block below run.
      bool isSlotImage = false;
      string albumName = "Subject Photos";

      string albumID = "";
      // Album names are compared exactly, and the first album named "Subject Photos" wins. Its ID
      // is stored on the project so that later payloads can read fp.SydevexAlbumID.
      foreach (PostAlbumResultAlbum album in SydevexController.GetAlbums(AccessToken, ApiRoot, fp.SydevexProjectID).albums)
      {
        if (album.name == albumName)
        {
          albumID = album.id;
          fp.SydevexAlbumID = albumID;
          // Both data contexts are submitted through the main dispatcher, as every other
          // SubmitChanges in this class is.
          fp.MainDispatcher.Invoke(() =>
          {
            fp.FlowProjectDataContext.SubmitChanges();
            fp.FlowMasterDataContext.SubmitChanges();
          });
          break;
        }
      }

      logger.Info("SYDEVEX Upload AlbumID: " + albumID);

      // An album is created only when none matched. If CreateAlbum returns an empty ID, nothing is
      // stored, and the photo payloads below read whatever fp.SydevexAlbumID already held.
      if (String.IsNullOrEmpty(albumID))
      {
        string albumPayload = "album[name]=" + HttpUtility.UrlEncode("Subject Photos");
        albumPayload += @"&parent_resource_type=project";
        albumPayload += @"&parent_resource_id=" + HttpUtility.UrlEncode(fp.SydevexProjectID);
        albumPayload += @"&album[tags][]=" + HttpUtility.UrlEncode("Subject Photos");
        albumID = SydevexController.CreateAlbum(AccessToken, albumPayload, ApiRoot);

        if (!String.IsNullOrEmpty(albumID))
        {
          fp.SydevexAlbumID = albumID;
          fp.MainDispatcher.Invoke(() =>
          {
            fp.FlowProjectDataContext.SubmitChanges();
            fp.FlowMasterDataContext.SubmitChanges();
          });
        }
      }

      logger.Info("SYDEVEX Upload AlbumID: " + albumID);

      // Each call works in its own new subfolder of the Flow temp directory, named by a generated
      // ticket string. This keeps copied and rendered files from different calls apart. The folder
      // is not removed here.
      string tempPath = Path.Combine(FlowContext.FlowTempDirPath, Flow.Lib.Helpers.TicketGenerator.GenerateTicketString(5));
      if (!Directory.Exists(tempPath))
      {
        Directory.CreateDirectory(tempPath);
      }

      ImageUploadJob iUpload = new ImageUploadJob();

      // These flags choose which variants are queued for green-screen or PNG images. With the
      // values set here, that branch queues only the original variant.
      bool uploadNormal = true;
      bool uploadAlpha = false;
      bool uploadAlphaS = false;
      bool uploadPngWBg = false;

      List<ImageToUpload> imagesToUpload = new List<ImageToUpload>();
      logger.Info("Getting Images ready for upload: " + imagesToUpload.Count());
      logger.Info("Adding Image To SYDEVEX Upload Queue: " + si.Subject.TicketCode + " - " + si.ImageFileName);
      // A plain image (no green-screen settings and not a PNG) gets a single entry. It has no
      // chroma key string, and because useGSOriginal is false it is rendered through
      // RenderTempImage rather than copied.
      if (string.IsNullOrEmpty(si.GreenScreenSettings) && si.IsPng == false)
      {
        ImageToUpload image = new ImageToUpload();
        image.SubjectImage = si;
        image.BackgroundPath = string.Empty;
        image.uploadPng = false;
        imagesToUpload.Add(image);
      }
      else
      {
        //NORMAL
        if (uploadNormal)
        {
          ImageToUpload originalImage = new ImageToUpload();
          originalImage.SubjectImage = si;
          originalImage.BackgroundPath = string.Empty;
          originalImage.uploadPng = false;
          // useGSOriginal sends the full-resolution file as it is. The chroma key tag is
          // "processed" for a PNG and "green" otherwise.
          originalImage.useGSOriginal = true;
          if (si.IsPng)
          {
            originalImage.chromakeyString = "processed";
          }
          else
          {
            originalImage.chromakeyString = "green";
          }
          imagesToUpload.Add(originalImage);
        }
        //ALPHA
        if (uploadAlpha)
        {
          ImageToUpload GSImage = new ImageToUpload();
          GSImage.SubjectImage = si;
          GSImage.BackgroundPath = si.GetOrderedBackground(true);
          GSImage.uploadPng = true;
          GSImage.chromakeyString = "processed";
          imagesToUpload.Add(GSImage);
        }
        //ALPHA SHADOW
        if (uploadAlphaS)
        {
          ImageToUpload GSImage = new ImageToUpload();
          GSImage.SubjectImage = si;
          GSImage.BackgroundPath = si.GetOrderedBackground(true);
          GSImage.uploadPng = false;
          imagesToUpload.Add(GSImage);
        }
        //PNG WITH BG
        if (uploadPngWBg)
        {
          ImageToUpload defaultBGImage = new ImageToUpload();
          defaultBGImage.SubjectImage = si;
          defaultBGImage.BackgroundPath = fp.DefaultGreenScreenBackground;
          defaultBGImage.uploadPng = false;
          imagesToUpload.Add(defaultBGImage);
        }
      }

      logger.Info("about to upload Images: " + imagesToUpload.Count);
      foreach (ImageToUpload imageToUpload in imagesToUpload)
      {
        logger.Info("About To Upload To SYDEVEX: " + si.Subject.TicketCode + " - " + si.ImageFileName);
        try
        {
          // Images already linked to a service photo are skipped unless ReSydevex marks them for
          // resending.
          if (string.IsNullOrEmpty(si.SydevexSubjectImageID) || si.ReSydevex)
          {

            string img = string.Empty;

            if (imageToUpload.useGSOriginal)
            {
              // The copy keeps the full-resolution file's own name inside the temp folder.
              img = Path.Combine(tempPath, Path.GetFileName(si.ImagePathFullRes));
              File.Copy(si.ImagePathFullRes, img);
            }
            else
            {
              // Quality defaults to 85 and takes the application preference only when that is
              // above 50. For example, a preference of 40 gives 85, and a preference of 92 gives
              // 92.
              long jpegQ = 85;
              if (fp.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression > 50)
                jpegQ = fp.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression;
              img = si.RenderTempImage(tempPath, isSlotImage, true, imageToUpload.BackgroundPath, imageToUpload.uploadPng,
                jpegQ, 300, false);
            }
            logger.Info("creating SYDEVEX image upload for " + img);

            // The file is opened only to read its pixel width and height for the payload. It is
            // disposed after the payload is built, which also releases the lock Image.FromFile
            // keeps on the file.
            Image tempImage = Image.FromFile(img);

            String imgName = Path.GetFileName(img);


            if (img.ToLower().EndsWith(".png"))
            {
              imgName = Path.GetFileName(img);
            }

            string json = string.Empty;
            string payload2 = string.Empty;
            // This form-encoded body is what CreateImage posts. With merge_duplicate=true, the
            // call can return an existing photo; that case is handled below, where no presigned
            // post comes back.
            String albumIdStr = "album_id=" + HttpUtility.UrlEncode(fp.SydevexAlbumID);
            albumIdStr += "&merge_duplicate=" + HttpUtility.UrlEncode("true");

            albumIdStr += "&photo[upload_file_name]=" + HttpUtility.UrlEncode(imgName);

            // The declared content type follows the file's extension: "png" gives image/png, and
            // anything else gives image/jpeg.
            if (img.ToLower().EndsWith("png"))
            {
              albumIdStr += "&photo[upload_content_type]=" + HttpUtility.UrlEncode("image/png");
            }
            else
            {
              albumIdStr += "&photo[upload_content_type]=" + HttpUtility.UrlEncode("image/jpeg");
            }
            albumIdStr += "&photo[upload_file_size]=" + (new FileInfo(img)).Length;
            albumIdStr += "&photo[width]=" + HttpUtility.UrlEncode(tempImage.Width.ToString());
            albumIdStr += "&photo[height]=" + HttpUtility.UrlEncode(tempImage.Height.ToString());
            // The crop is read as fractions of the image. A width and height summing to zero means
            // no crop is set, and then no crop fields are sent.
            decimal w = (decimal) si.CropW;
            decimal h = (decimal) si.CropH;
            decimal t = (decimal) si.CropT;
            decimal l = (decimal) si.CropL;


            if (isSlotImage == false)
            {
              if ((w + h) > 0)
              {
                logger.Info(si.Subject.TicketCode + " A - CROP W: " + w.ToString() + "CROP H: " + h.ToString() + "CROP T: " + t.ToString() + "CROP L: " + l.ToString());
                // Clamping keeps every edge inside the unit square. For example, W 0.6 with L 0.5
                // gives L+W 1.1, so L becomes 0.4. H 1.2 becomes 1 with T 0, and a negative T or L
                // becomes 0.
                if (h > 1)
                {
                  h = 1;
                  t = 0;
                }
                if (w > 1)
                {
                  w = 1;
                  l = 0;
                }

                if ((l + w) > 1)
                {
                  l = 1 - w;
                }
                if (l < 0)
                {
                  l = 0;
                }
                if ((t + h) > 1)
                {
                  t = 1 - h;
                }
                if (t < 0)
                {
                  t = 0;
                }

                if (h > 1)
                {
                  h = 1;
                  t = 0;
                }
                if (w > 1)
                {
                  w = 1;
                  l = 0;
                }

                logger.Info(si.Subject.TicketCode + " B - CROP W: " + w.ToString() + "CROP H: " + h.ToString() + "CROP T: " + t.ToString() + "CROP L: " + l.ToString());

                // The same crop goes into two places: inside the create payload under
                // photo[photo_crop], and into payload2, which the resend path passes to
                // UpdateImageData.
                albumIdStr += "&photo[photo_crop][name]=" + HttpUtility.UrlEncode("Default");
                albumIdStr += "&photo[photo_crop][x]=" + l.ToString();
                albumIdStr += "&photo[photo_crop][y]=" + t.ToString();
                albumIdStr += "&photo[photo_crop][width]=" + w.ToString();
                albumIdStr += "&photo[photo_crop][height]=" + h.ToString();

                payload2 = "photo_crop[name]=" + HttpUtility.UrlEncode("Default");
                payload2 += "&photo_crop[x]=" + l.ToString();
                payload2 += "&photo_crop[y]=" + t.ToString();
                payload2 += "&photo_crop[width]=" + w.ToString();
                payload2 += "&photo_crop[height]=" + h.ToString();
              }

            }

            

            if (si.IsGroupImage)
            {
              albumIdStr += "&photo[category]=" + HttpUtility.UrlEncode("group_category");
            }

            if (String.IsNullOrEmpty(imageToUpload.chromakeyString) == false)
            {
              albumIdStr += "&photo[chroma_key]=" + HttpUtility.UrlEncode(imageToUpload.chromakeyString);
            }

            // SourceComputer is sent as both the photographer name and the external ID. The
            // download side passes photographer_external_id on to AssignImage.
            if (String.IsNullOrEmpty(si.SourceComputer) == false)
            {
              albumIdStr += "&photo[photographer_name]=" + HttpUtility.UrlEncode(si.SourceComputer);
              albumIdStr += "&photo[photographer_external_id]=" + HttpUtility.UrlEncode(si.SourceComputer);
            }

            tempImage.Dispose();

            CreateImageResults result = null;

            // Resending an image the service already has updates only its crop, with no file
            // upload. A 404 error means the photo is gone, so the image is sent below as a new
            // photo with its file upload.
            bool photoGone = false;
            if (si.ReSydevex && String.IsNullOrEmpty(si.SydevexSubjectImageID) == false)
            {
              try
              {
                result = SydevexController.UpdateImageData(AccessToken, si.SydevexSubjectImageID, fp.SydevexAlbumID, ApiRoot, payload2);
                result.photo.id = si.SydevexSubjectImageID;
                si.ReSydevex = false;
              }
              catch (Exception e)
              {
                logger.Error("ERROR: Had an error updating existing Image: " + e.Message);
                if (e.Message.Contains("404") == true)
                {
                  photoGone = true;
                }
              }
              fp.MainDispatcher.Invoke(() =>
              {
                fp.FlowProjectDataContext.SubmitChanges();
              });
              // If the update produced no usable ID, the assignment falls back to the stored
              // SydevexSubjectImageID.
              if (si.IsPrimary && photoGone == false)
              {
                if (result == null || (result.photo == null ) || (result.photo.id == null) )
                {
                  MakePhotoAssignment(si.Subject.SydevexSubjectID, si.SydevexSubjectImageID, si.IsPrimary);
                }
                else
                {
                  MakePhotoAssignment(si.Subject.SydevexSubjectID, result.photo.id, si.IsPrimary);
                }
              }
              if (photoGone == false)
                continue;
            }

            // Reached for new images, and for resends whose stored photo answered 404. The reply
            // carries the service photo ID, and usually a presigned post for the file.
            result = SydevexController.CreateImage(AccessToken, albumIdStr, fp.SydevexAlbumID, ApiRoot);

           
            bool isPrimary = si.IsPrimary;

            // Any exception here is logged and rethrown to the outer catch. That catch ends the
            // whole method with null.
            try
            {
              // With no presigned post, the service already holds this file. The returned ID is
              // recorded, the photo is assigned to the subject (as primary if si.IsPrimary), and
              // no file upload is queued for this entry.
              if (result.photo.presigned_post == null || result.photo.presigned_post.url == null)
              {
                logger.Info("tried to upload an image that is already up");
                logger.Info("SYDEVEX ID: " + result.photo.id);
                si.SydevexSubjectImageID = result.photo.id;
                si.DateModified = DateTime.Now;
                si.Subject.DateModified = DateTime.Now;
                si.Subject.FlagForMerge = true;
                si.ReSydevex = false;
                MakePhotoAssignment(si.Subject.SydevexSubjectID, result.photo.id, si.IsPrimary);
                continue;
              }
              // The file is not sent here. The target URL, the presigned form fields and the
              // content type are packed into an ImageUploadItem, along with the token, API root
              // and photo ID stored under the Verify names.
              String url = result.photo.presigned_post.url;
              String contentType = "image/jpeg";
              // The upload's content type follows si.IsPng, while the payload above chose its type
              // from the file extension.
              if (si.IsPng)
              {
                contentType = "image/png";
              }

              logger.Info("SYDEVEX ID: " + result.photo.id);

              String fName = Path.GetFileName(img);

              List<ImageUploadHeader> imageHeaders = new List<ImageUploadHeader>();

              foreach (KeyValuePair<string, string> kp in result.photo.presigned_post.fields)
              {
                imageHeaders.Add(new ImageUploadHeader(kp.Key, kp.Value));
              }

              ImageUploadItem item = new ImageUploadItem();
              item.ImageName = img;
              item.Url = url;
              item.ContentType = contentType;
              item.HttpHeaders = imageHeaders;
              item.VerifyAccessToken = AccessToken;
              item.VerifyApiRoot = ApiRoot;
              item.VerifyPhotoId = result.photo.id;
              item.SYDEVEXSubjectID = si.Subject.SydevexSubjectID;
              item.SYDEVEXPhotoID = result.photo.id;
              item.IsPrimary = isPrimary;

              iUpload.images.Add(item);
              string sydevexMediaID = result.photo.id;
              // The returned ID is recorded unless this entry is a PNG and an alpha-shadow or
              // PNG-with-background variant is also enabled. With the current flags, every entry
              // records it.
              if (!imageToUpload.uploadPng || !(uploadAlphaS || uploadPngWBg))
              {
                si.SydevexSubjectImageID = sydevexMediaID;
                si.Subject.FlagForMerge = true;
                si.DateModified = DateTime.Now;
                si.Subject.DateModified = DateTime.Now;
                si.ReSydevex = false;
              }

              // Only the project context is saved after each image. The master context, which
              // holds the album ID, is saved once at the end.
              fp.MainDispatcher.Invoke(() =>
              {
                fp.FlowProjectDataContext.SubmitChanges();
              });
            }
            catch (Exception e)
            {
              logger.Error("crap, failed");
              throw;
            }
          }
        }
        catch (Exception ex)
        {
          // Any failure in an entry shows a blocking message naming the subject's ticket code,
          // logs the error, and returns null. Items already added to iUpload are lost with it.
          fp.MainDispatcher.Invoke(() =>
          {
            new FlowMessageBox("SYDEVEX Upload", "There were image upload problems. Please correct the problems and then try again\n\nSUBJECT: " + si.Subject.TicketCode) { CancelButtonVisible = false }.ShowDialog();
          });
          logger.Error("FAILED To Upload To SYDEVEX: " + si.Subject.TicketCode + " - " + si.ImageFileName);
          logger.ErrorException("Error:", ex);
          return null;
        }
      }

      fp.MainDispatcher.Invoke(() =>
      {
        fp.FlowMasterDataContext.SubmitChanges();
      });
      return iUpload;
    }

    /// <summary>
    /// Links a service photo to a service subject by posting a form to the
    /// subject-photo-assignments endpoint, with is_primary=true added for primary images. The
    /// response body is read and dropped. Any error, including the WebException that GetResponse
    /// throws for an error status, is logged and swallowed, so a failed assignment never stops an
    /// upload.
    /// </summary>
    private void MakePhotoAssignment(string sydevexSubjectID, string sydevexPhotoID, bool isPrimary)
    {
      try
      {
        string text = "subject_photo_assignment[subject_id]=" + sydevexSubjectID;
        text = text + "&subject_photo_assignment[photo_id]=" + sydevexPhotoID;

        if (isPrimary)
          text += "&is_primary=true";


        string url = ApiRoot + @"/api/subject-photo-assignments";

        logger.Info("URL: " + url);

        var request = (System.Net.HttpWebRequest) WebRequest.Create(url);

        request.ContentType = "application/x-www-form-urlencoded";
        request.Method = "POST";
        request.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
        request.Headers.Add("Authorization: Bearer " + AccessToken);
        // This request asks for the v2 media type. GetOrgID and GetProjectTemplateDataFields ask
        // for v1.
        request.Accept = "application/vnd.sydevex.io.v2+json";

        using (var streamWriter = new StreamWriter(request.GetRequestStream()))
        {
          streamWriter.Write(text);
          streamWriter.Flush();
          streamWriter.Close();
          logger.Info("making request");
          using (StreamReader sr = new StreamReader(((HttpWebResponse) request.GetResponse()).GetResponseStream()))
          {
            logger.Info("reading stream");
            string result = sr.ReadToEnd();
          }
        }
        logger.Info("done marking primary");
      }
      catch (Exception ex)
      {
        logger.Error("ERROR marking primary: " + ex.Message);
      }
    }

    /// <summary>
    /// GETs one project and returns only its inner project object. A WebException gives null, while
    /// a body that cannot be deserialized throws. GetProjectData reads the same URL but returns the
    /// wrapper.
    /// </summary>
    public SYDEVEXProject GetProject(string projectID)
    {
      logger.Info("Get Project Data");
      var request = (System.Net.HttpWebRequest) WebRequest.Create(ApiRoot+"/api/projects/" + projectID);

      request.ContentType = "text/json";
      request.Method = "GET";
      request.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
      request.Headers.Add("Authorization: Bearer " + AccessToken);
      request.Accept = "application/vnd.sydevex.io.v2+json";
      string text = "";
      try
      {
        using (WebResponse response = request.GetResponse())
        {
          using (System.IO.Stream stream = response.GetResponseStream())
          {
            using (StreamReader sr = new StreamReader(stream))
            {
              text = sr.ReadToEnd();
            }
          }
        }
      }
      catch (WebException webex)
      {
        return null;
      }

      JavaScriptSerializer js = new JavaScriptSerializer();
      // Lifts the serializer's default length limit so that large responses still deserialize.
      js.MaxJsonLength = Int32.MaxValue;
      var returnResult = js.Deserialize<GetProjectResults>(text);

      return returnResult.project;
    }

    /// <summary>
    /// Reads the signed-in user's record and returns its organization_id. It returns null on a
    /// WebException, and GetAllSubOrgs puts the result into its request URL.
    /// </summary>
    public string GetOrgID()
    {
      logger.Info("Authenticate");
      var request = (System.Net.HttpWebRequest) WebRequest.Create(ApiRoot+"/api/users/me");

      request.ContentType = "text/json";
      request.Method = "GET";
      request.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
      request.Headers.Add("Authorization: Bearer " + AccessToken);
      request.Accept = "application/vnd.sydevex.io.v1+json";
      string text = "";
      try
      {
        using (WebResponse response = request.GetResponse())
        {
          using (System.IO.Stream stream = response.GetResponseStream())
          {
            using (StreamReader sr = new StreamReader(stream))
            {
              text = sr.ReadToEnd();
            }
          }
        }
      }
      catch (WebException webex)
      {
        return null;
      }

      JavaScriptSerializer js = new JavaScriptSerializer();
      js.MaxJsonLength = Int32.MaxValue;
      var returnResult = js.Deserialize<MeResults>(text);

      return returnResult.organization_id;
    }

    /// <summary>
    /// Runs the deleted-subject sync before the deleted-image sync, passing null as the last
    /// argument of each.
    /// </summary>
    public void SyncDeletedSubsAndImgs(FlowProject flowProject)
    {
      SydevexController.SyncDeletedSubjects(flowProject, AccessToken, ApiRoot, null);
      SydevexController.SyncDeletedSubjectImagess(flowProject, AccessToken, ApiRoot, null);
    }

   

    /// <summary>
    /// Sends one subject's data fields as service properties. It posts a new subject when no
    /// service ID is stored, or updates the stored one. The method changes the Subject's ID and
    /// flags but does not call SubmitChanges itself.
    /// </summary>
    public void CreateOrUpdateSYDEVEXSubject(FlowProject flowProject, Subject s)
    {
      // ProjectResult caches the service project. When it belongs to another project it is fetched
      // again and dataFields is dropped, because field IDs come from that project's template.
      if (ProjectResult == null || ProjectResult.project.id != flowProject.SydevexProjectID)
      {
        ProjectResult = GetProjectData(flowProject.SydevexProjectID);
        dataFields = null;
      }

      if (dataFields == null || dataFields.Count < 1)
        dataFields = GetProjectTemplateDataFields(ProjectResult.project.project_template_id);

      // These flags are set before sending. ReSydevex is finally set from updateFailed at the end,
      // so it stays true only when the update failed.
      s.FlagForMerge = true;
        s.DateModified = DateTime.Now;
        s.ReSydevex = false;
        string payload = "project_id=" + flowProject.SydevexProjectID +
                         "&subject[merge_properties]=true";
      // Each datum is sent only when its field label exists in the template map. Booleans go as
      // "Yes"/"No", and ints, DateTimes and non-empty strings go as text. For example, a true
      // datum on a field with ID 42 adds subject[properties][42]=Yes.
      foreach (SubjectDatum sd in s.SubjectData)
        {
          if (sd.Value != null && dataFields.ContainsKey(sd.Field) && sd.Value.GetType() == typeof(bool))
          {
            if ((bool) sd.Value)
              payload += "&subject[properties][" + dataFields[sd.Field] + "]=" + HttpUtility.UrlEncode("Yes");
            else
              payload += "&subject[properties][" + dataFields[sd.Field] + "]=" + HttpUtility.UrlEncode("No");
          }


          if (sd.Value != null && dataFields.ContainsKey(sd.Field) && sd.Value.GetType() == typeof(int))
          {
            payload += "&subject[properties][" + dataFields[sd.Field] + "]=" + HttpUtility.UrlEncode(sd.Value.ToString());
          }

          if (sd.Value != null && dataFields.ContainsKey(sd.Field) && sd.Value.GetType() == typeof(DateTime))
          {
            payload += "&subject[properties][" + dataFields[sd.Field] + "]=" +
                       HttpUtility.UrlEncode(sd.Value.ToString());
          }
          else if (dataFields.ContainsKey(sd.Field) && sd.Value != null && String.IsNullOrEmpty(sd.Value as String) == false)
          {
            payload += "&subject[properties][" + dataFields[sd.Field] + "]=" + HttpUtility.UrlEncode(sd.Value.ToString());
          }

        }

        // Group fields are added only when the preference is on, the project has groups, and the
        // template has both "Group Name" and "Group Guid" fields. The first group in GroupList
        // that contains the subject is used.
        if (flowProject.FlowMasterDataContext.PreferenceManager.Application.AddGroupFieldsToSYDEVEXSubject && flowProject.FlowProjectDataContext.Groups != null &&
            flowProject.FlowProjectDataContext.Groups.Count() > 0)
        {
          Group foundGroup = null;
          // The group lookup runs on the main dispatcher, where GroupList and its Subjects
          // collections are read.
          flowProject.MainDispatcher.Invoke(() =>
          {
            foreach (var g in flowProject.GroupList)
            {
              if (g.Subjects.Contains(s))
              {
                foundGroup = g;
                break;
              }
            }
          });

          if (foundGroup != null && dataFields.ContainsKey("Group Name") && dataFields.ContainsKey("Group Guid"))
          {
            payload += "&subject[properties][" + dataFields["Group Name"] + "]=" + HttpUtility.UrlEncode(foundGroup.GroupDesc);
            payload += "&subject[properties][" + dataFields["Group Guid"] + "]=" + HttpUtility.UrlEncode(foundGroup.GroupGuid.ToString());
          }
        }

        // The service merges on the "Ticket Code" field. If the template lacks that label, the
        // dictionary indexer throws KeyNotFoundException before any request is made.
        payload += "&merge_duplicate=true&merge_strict=false&merge_field_ids[]=" + dataFields["Ticket Code"];
        bool updateFailed = false;

        // With no stored ID, the subject is posted and takes the ID that is returned.
        if (String.IsNullOrEmpty(s.SydevexSubjectID))
        {
          String id = SydevexController.PostSubjectData(AccessToken, payload, flowProject.SydevexProjectID, ApiRoot);
          s.SydevexSubjectID = id;
          s.DateModified = DateTime.Now;
          s.FlagForMerge = true;
          s.ReSydevex = false;
        }
        else
        {
          //try update
          
          try
          {
            bool success = SydevexController.UpdateSubjectData(AccessToken, payload, flowProject.SydevexProjectID, ApiRoot, s.SydevexSubjectID);
            if (success)
            {
              s.DateModified = DateTime.Now;
              s.FlagForMerge = true;
              s.ReSydevex = false;
            }
            else
              updateFailed = true;
          }
          catch (Exception ex)
          {
            logger.Error("ERROR: Had an error updating existing subject: " + ex.Message);
            // A 404 error means the stored subject ID no longer exists on the service, so the
            // subject is posted again and takes the new ID. Other errors leave the subject marked
            // for resending.
            if (ex.Message.Contains("404") == true)
            {
              String id = SydevexController.PostSubjectData(AccessToken, payload, flowProject.SydevexProjectID, ApiRoot);
              s.SydevexSubjectID = id;
              s.DateModified = DateTime.Now;
              s.FlagForMerge = true;
              s.ReSydevex = false;
            }
            else
              updateFailed = true;
          }
          //try and update the subject data

          //if that fails, then try and upload a new one
        }

        // Ends as true only when the update returned false, or threw something other than a 404
        // error.
        s.ReSydevex = updateFailed;
      
    }
    
    /// <summary>
    /// Runs on a background thread and returns at once. With pullOnly set, it creates a local
    /// subject for each service subject not yet linked by SydevexSubjectID; without it, it only steps
    /// the progress display.
    /// </summary>
    public void SyncSubjectData(FlowProject flowProject, bool pullOnly)
    {
      // This progress object is replaced inside the thread once the subject count is known.
      logger.Info("SyncSubjectData A");
      NotificationProgressInfo prog = new NotificationProgressInfo("Sending Project to SYDEVEX", "Sending Project to SYDEVEX");
      bool PleaseWait = true;
      // The work runs on a new thread, so the caller never waits for the download or for the
      // records to be created.
      Thread thread = new Thread(
        () =>
        {
          //Wait to allow parent window to get created
          Thread.Sleep(5000);
          logger.Info("SyncSubjectData B"); 
          // Fetches every service subject in the project. Clearing dataFields and ProjectResult
          // forces both to be fetched again for this project before new subjects are built.
          var subs = GetSubjects(flowProject.SydevexProjectID).subjects;
          dataFields = null;
          ProjectResult = null;
          int i = 0;
          logger.Info("SyncSubjectData C");     
            flowProject.MainDispatcher.Invoke(() =>
            {
              // The progress display is created and stepped on the main dispatcher, with one step
              // per service subject.
              prog = new NotificationProgressInfo("Importing Subject Data", 0, subs.Count(), 1, "Importing Data {0} of {1}");
              prog.Display();
            });
          logger.Info("SyncSubjectData D");
          foreach (SYDEVEXSubject sydevexSub in subs)
          {
            i += 1;
            flowProject.MainDispatcher.Invoke(() =>
            {
              prog.Step();
              prog.Update();
            });

              if (pullOnly)
              {

              
              // A service subject counts as already local when any subject in CurrentFlowProject
              // has the same SydevexSubjectID. Lookup and insertion use CurrentFlowProject, while
              // progress and the final submit use flowProject.
              if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.Any(
                    sss => sss.SydevexSubjectID == sydevexSub.id) == false)
              {

                if (ProjectResult == null || ProjectResult.project.id != flowProject.SydevexProjectID)
                {
                  ProjectResult = GetProjectData(flowProject.SydevexProjectID);
                }
                if (dataFields == null || dataFields.Count < 1)
                  dataFields = GetProjectTemplateDataFields(ProjectResult.project.project_template_id);

                // The new Subject is built and saved on the main dispatcher.
                flowProject.MainDispatcher.Invoke(() =>
                {
                  Subject ss = new Subject(FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                  ss.FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
                  if (!ss.SubjectGuid.HasValue)
                  {
                    ss.SubjectGuid = Guid.NewGuid();
                  }
                 
                  // Required fields start as "No Data" (string) or 0 (int). A service property
                  // then overwrites any field whose name or description matches a template label.
                  foreach (SubjectDatum sd in ss.SubjectData)
                  {
                    if (sd.IsRequiredField == true)
                    {
                      if (sd.FieldType == typeof(string))
                        sd.Value = "No Data";
                      if (sd.FieldType == typeof(int))
                        sd.Value = 0;
                    }
                    // The ticket code is taken from the property stored under the "Ticket Code"
                    // field's ID, when the service subject has one.
                    foreach (var v in dataFields)
                    {
                      if (v.Key == "Ticket Code" && !string.IsNullOrEmpty(v.Value.ToString()) && sydevexSub.properties.ContainsKey(v.Value))
                        ss.TicketCode = sydevexSub.properties[v.Value];
                      if (sd.Field == v.Key || sd.FieldDesc == v.Key)
                      {
                        if (sydevexSub.properties.ContainsKey(v.Value))
                        {
                          sd.Value = sydevexSub.properties[v.Value];
                        }
                      }
                    }
                  }

                  // SydevexTrigger marks subjects whose ticket code was derived locally, so ReSydevex is
                  // set to resend that code to the service.
                  bool SydevexTrigger = false;
                  if (String.IsNullOrEmpty(ss.TicketCode))
                  {
                    // When no ticket code came from properties and the project has an AccessCode
                    // field, the code is taken from the first of these that has a value. That is
                    // the listed subject's access code, then, only if the local "Access Code"
                    // datum is empty, a full fetch of the subject; otherwise the local datum.
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(
                  psf => psf.ProjectSubjectFieldDesc == "AccessCode"))
                      {
                        SydevexTrigger = true;
                        if (sydevexSub != null && sydevexSub.access_code != null && sydevexSub.access_code.code != null)
                        {
                          ss.TicketCode = sydevexSub.access_code.code;
                        }
                        else if (ss.SubjectData["Access Code"].Value == null)
                        {
                          SYDEVEXSubject fullSub = GetSYDEVEXSubject(sydevexSub.id);
                          if (fullSub != null && fullSub.access_code != null && fullSub.access_code.code != null)
                          {
                            ss.TicketCode = fullSub.access_code.code;
                          }
                        }
                        else
                        {
                          ss.TicketCode = ss.SubjectData["Access Code"].Value.ToString();
                        }
                      
                      }
                  
                  }

                  // As a last resort, a generated ticket string is used, and the subject is
                  // flagged for resending.
                  if (String.IsNullOrEmpty(ss.TicketCode))
                  {
                    SydevexTrigger = true;
                    ss.TicketCode = TicketGenerator.GenerateTicketString();
                  }
                  ss.FlagForMerge = true;
                  ss.DateModified = DateTime.Now;
                  // The subject is inserted, saved and submitted before SaveSubjectData runs.
                  FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.InsertOnSubmit(ss);
                  ss.Save();
                  FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                  ss.SaveSubjectData();
                  // SydevexSubjectID and ReSydevex are set after the final submit, so they persist only
                  // on a later SubmitChanges, such as the one in the completion step.
                  ss.SydevexSubjectID = sydevexSub.id;
                  if (SydevexTrigger)
                    ss.ReSydevex = true;
                });
              }
            }
          }
          logger.Info("SyncSubjectData E");
            // On completion, the progress display is closed. The subject grid and its data are
            // refreshed when a SubjectList exists, and then the project context is submitted.
            flowProject.MainDispatcher.Invoke(() =>
            {
              prog.Complete("All Done");
              prog.Dispose();
              if (FlowController.ProjectController.CurrentFlowProject.SubjectList != null)
              {
                FlowController.ProjectController.CurrentFlowProject.SubjectList.RefreshDataGridCollectionView();
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateAllSubjectData();
              }
              flowProject.FlowProjectDataContext.SubmitChanges();
            });

            PleaseWait = false;
        });
      // The thread is set to MTA; all UI work inside it goes through MainDispatcher.Invoke.
      thread.SetApartmentState(ApartmentState.MTA);
      thread.Start();
      


    }

    /// <summary>
    /// Fetches a project template and maps each subject field's effective_label to its field ID.
    /// The rest of this class reads service properties through this map. A WebException gives null,
    /// and two fields with the same label make Dictionary.Add throw ArgumentException.
    /// </summary>
    public Dictionary<string, string> GetProjectTemplateDataFields(string projectTemplateID)
    {
      logger.Info("Authenticate");
      var request = (System.Net.HttpWebRequest) WebRequest.Create(ApiRoot+"/api/project-templates/" + projectTemplateID);

      request.ContentType = "text/json";
      request.Method = "GET";
      request.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
      request.Headers.Add("Authorization: Bearer " + AccessToken);
      request.Accept = "application/vnd.sydevex.io.v1+json";
      string text = "";
      try
      {
        using (WebResponse response = request.GetResponse())
        {
          using (System.IO.Stream stream = response.GetResponseStream())
          {
            using (StreamReader sr = new StreamReader(stream))
            {
              text = sr.ReadToEnd();
            }
          }
        }
      }
      catch (WebException webex)
      {
        return null;
      }
      Dictionary<string, string> do_ret_val = new Dictionary<string, string>();

      JavaScriptSerializer js = new JavaScriptSerializer();
      js.MaxJsonLength = Int32.MaxValue;
      var returnResult = js.Deserialize<GetProjectTemplateResults>(text);

      foreach (GetProjectTemplateResultsSubjectField field in returnResult.project_template.subject_fields)
      {
        do_ret_val.Add(field.effective_label, field.id);
      }

      return do_ret_val;
      
    }

    /// <summary>
    /// GETs one service subject by ID. It returns null on a WebException. SyncSubjectData uses it
    /// when the subject list lacks an access code.
    /// </summary>
    public SYDEVEXSubject GetSYDEVEXSubject(string sydevexSubjectID)
    {

      var request = (System.Net.HttpWebRequest) WebRequest.Create(ApiRoot+ "/api/subjects/"+sydevexSubjectID);

      request.ContentType = "text/json";
      request.Method = "GET";
      request.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
      request.Headers.Add("Authorization: Bearer " + AccessToken);
      request.Accept = "application/vnd.sydevex.io.v2+json";
      string text = "";
      try
      {
        using (WebResponse response = request.GetResponse())
        {
          using (System.IO.Stream stream = response.GetResponseStream())
          {
            using (StreamReader sr = new StreamReader(stream))
            {
              text = sr.ReadToEnd();
            }
          }
        }
      }
      catch (WebException webex)
      {
        return null;
      }

      JavaScriptSerializer js = new JavaScriptSerializer();
      js.MaxJsonLength = Int32.MaxValue;
      var returnResult = js.Deserialize<SYDEVEXSubjectContainer>(text);

      return returnResult.subject;

    }

    /// <summary>
    /// Delegates to SydevexController with this controller's token and API root.
    /// </summary>
    private SYDEVEXSubjects GetSubjects(string sydevexProjectID)
    {
      return SydevexController.GetSubjects(sydevexProjectID, this.AccessToken, this.ApiRoot);
    }

    /// <summary>
    /// Returns the whole project response, or null on a WebException. Callers read
    /// project.project_template_id from it to load dataFields.
    /// </summary>
    public GetProjectResults GetProjectData(string projectID)
    {
      logger.Info("Get Project Data");
      var request = (System.Net.HttpWebRequest) WebRequest.Create(ApiRoot+"/api/projects/" + projectID);

      request.ContentType = "text/json";
      request.Method = "GET";
      request.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
      request.Headers.Add("Authorization: Bearer " + AccessToken);
      request.Accept = "application/vnd.sydevex.io.v2+json";
      string text = "";
      try
      {
        using (WebResponse response = request.GetResponse())
        {
          using (System.IO.Stream stream = response.GetResponseStream())
          {
            using (StreamReader sr = new StreamReader(stream))
            {
              text = sr.ReadToEnd();
            }
          }
        }
      }
      catch (WebException webex)
      {
        return null;
      }

      JavaScriptSerializer js = new JavaScriptSerializer();
      js.MaxJsonLength = Int32.MaxValue;
      return js.Deserialize<GetProjectResults>(text);
    }

    /// <summary>
    /// Copies service subject data into local subjects when the auto-sync data preference is on. A
    /// service subject is matched to a local subject by its "Ticket Code" property. Matched
    /// subjects get field and group updates, and unmatched ones are created locally. It returns
    /// true in every case, including when it stops early or the preference is off.
    /// </summary>
    public bool DownloadSubjectDataSYDEVEX(SYDEVEXSubjects allSubjects, BackgroundWorker _backgroundWorker, SYDEVEXDownloadStats stats)
    {
      if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncData)
      {
        GetProjectResults project = SydevexController.GetProjectData(AccessToken, FlowController.ProjectController.CurrentFlowProject.SydevexProjectID, ApiRoot);
        Dictionary<String, String> fields = null;
        if (project != null && project.project != null && project.project.project_template_id != null)
        {
          fields = SydevexController.GetProjectTemplateDataFields(AccessToken, project.project.project_template_id, ApiRoot);

          // The progress counter uses a post-increment, so it shows the number of subjects already
          // done. For three subjects the messages read 0, 1 and 2 of 3, and the report after the
          // loop reads 3 of 3.
          int originalcount = allSubjects.subjects.Count;
          int i = 0;
          foreach (SYDEVEXSubject ps in allSubjects.subjects)
          {
            if (_backgroundWorker != null)
            {
              stats.LatestMessage = "Downloading subject data from SYDEVEX " + (i++) + " of " + originalcount;
              _backgroundWorker.ReportProgress(0, stats);
            }

            // The loop stops while the capture screen is adding or editing a subject. Subjects not
            // yet reached stay unsynced until a later run.
            if (FlowController.CaptureController.SubjectRecordController.CollectionNavigator.EditState == EditState.Add)
              break;
            if (FlowController.CaptureController.SubjectRecordController.CollectionNavigator.EditState == EditState.Edit)
              break;



            // Only subjects with a "Ticket Code" property take part. fields["Ticket Code"] throws
            // KeyNotFoundException when the template has no such label.
            if (ps.properties.Count > 0 && ps.properties.ContainsKey(fields["Ticket Code"]))
            {
              Subject subj = FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => s.TicketCode == ps.properties[fields["Ticket Code"]]);
              if (subj != null)
              {
                // A subject flagged ReSydevex has local changes waiting to be sent, so service
                // values are not applied to it.
                if (subj.ReSydevex == false)
                {
                  Boolean doSubSave = false;
                  if (ps.id != subj.SydevexSubjectID)
                  {
                    subj.SydevexSubjectID = ps.id;
                    doSubSave = true;
                  }
                  foreach (SubjectDatum sd in subj.SubjectData)
                  {
                    if (fields.ContainsKey(sd.Field))
                    {
                      // A boolean field flips only when the service says "No" for a local true, or
                      // "Yes" for a local false.
                      if (sd.FieldType == typeof(bool))
                      {
                        if (ps.properties.ContainsKey(fields[sd.Field]) && sd.Value != null && sd.Value.GetType() == typeof(bool) && (bool) sd.Value && ps.properties[fields[sd.Field]] == "No")
                        {
                          sd.Value = false;
                          doSubSave = true;
                        }
                        else if (ps.properties.ContainsKey(fields[sd.Field]) && sd.Value != null && sd.Value.GetType() == typeof(bool) && (bool) sd.Value == false && ps.properties[fields[sd.Field]] == "Yes")
                        {
                          sd.Value = true;
                          doSubSave = true;
                        }
                        else if (ps.properties.ContainsKey(fields[sd.Field]) && sd.Value != null && sd.Value.GetType() == typeof(int) && (int) sd.Value == 0 && ps.properties[fields[sd.Field]] == "0")
                        {
                          sd.Value = 0;
                          doSubSave = true;
                        }
                        else if (ps.properties.ContainsKey(fields[sd.Field]) && sd.Value != null && sd.Value.GetType() == typeof(int) && (int) sd.Value == 1 && ps.properties[fields[sd.Field]] == "1")
                        {
                          sd.Value = 1;
                          doSubSave = true;
                        }
                      }
                      else
                      {
                        // Other fields are compared as text. Convert.ToString turns a null local
                        // value into an empty string, so a null value matches an empty property
                        // and is left as it is.
                        if (ps.properties.ContainsKey(fields[sd.Field]) && Convert.ToString(sd.Value) != ps.properties[fields[sd.Field]])
                        {
                          sd.Value = ps.properties[fields[sd.Field]];
                          doSubSave = true;
                        }
                      }
                    }
                  }
                  // Saving runs only when the service ID or a datum changed, and each such subject
                  // adds one to SubjectsModified.
                  if (doSubSave)
                  {
                    stats.SubjectsModified++;
                    subj.SaveSubjectData();
                    subj.ReSydevex = false;
                  }

                  if (fields.ContainsKey("Group Name") || fields.ContainsKey("Group Guid"))
                  {
                    string gName = null;
                    string gGuid = null;
                    // The property is looked up and read by field ID.
                    if (fields.ContainsKey("Group Name"))
                      if (ps.properties.ContainsKey(fields["Group Name"]))
                        gName =
                          ps.properties[fields["Group Name"]];
                    if (fields.ContainsKey("Group Guid"))
                      if (ps.properties.ContainsKey(fields["Group Guid"]))
                        gGuid =
                          ps.properties[fields["Group Guid"]];

                    Group foundGroup = null;

                    // Group membership is read and changed on the main dispatcher.
                    FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                      if (FlowController.ProjectController.CurrentFlowProject.GroupList != null && FlowController.ProjectController.CurrentFlowProject.GroupList.Count() > 0)
                      {
                        foreach (Group g in FlowController.ProjectController.CurrentFlowProject.GroupList)
                        {
                          if (g.Subjects.Contains(subj))
                          {
                            foundGroup = g;
                          }
                          if (foundGroup != null)
                            break;
                        }

                        if (foundGroup != null)
                        {

                          // The subject is reassigned only when it already has a local group whose
                          // GUID or name differs from the service's; it moves to the local group
                          // matching the service's GUID or name.
                          if (foundGroup.GroupGuid.ToString() != gGuid || foundGroup.GroupDesc != gName)
                          {
                            Group serviceGroup = FlowController.ProjectController.CurrentFlowProject.GroupList.FirstOrDefault(sg =>
                              (gGuid != null && sg.GroupGuid.ToString() == gGuid) || (gName != null && sg.GroupDesc == gName));
                            if (serviceGroup != null && serviceGroup != foundGroup)
                              serviceGroup.AssignSubject(subj);
                          }
                        }
                      }

                    });

                  }

                }
              }
              else
              {
                // No local subject has this ticket code, so one is built from the service
                // properties, as in SyncSubjectData.
                FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                {
                  Subject ss = new Subject(FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                  ss.FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
                  if (!ss.SubjectGuid.HasValue)
                  {
                    ss.SubjectGuid = Guid.NewGuid();
                  }

                  foreach (SubjectDatum sd in ss.SubjectData)
                  {
                    if (sd.IsRequiredField == true)
                    {
                      if (sd.FieldType == typeof(string))
                        sd.Value = "No Data";
                      if (sd.FieldType == typeof(int))
                        sd.Value = 0;
                    }
                    foreach (var v in fields)
                    {
                      if (v.Key == "Ticket Code" && !string.IsNullOrEmpty(v.Value.ToString()) &&
                          ps.properties.ContainsKey(v.Value))
                        ss.TicketCode = ps.properties[v.Value];
                      if (sd.Field == v.Key || sd.FieldDesc == v.Key)
                      {
                        if (ps.properties.ContainsKey(v.Value))
                        {
                          // For boolean fields, "true" and "yes" in any case become true, and
                          // every other text becomes false. The continue moves on to the next
                          // template field.
                          if (sd.FieldType == typeof(bool))
                          {
                            string boolString = ps.properties[v.Value];
                            if (boolString.ToLower() == "true")
                            {
                              sd.Value = true;
                            }
                            else if (boolString.ToLower() == "yes")
                            {
                              sd.Value = true;
                            }
                            else
                            {
                              sd.Value = false;
                            }
                            continue;
                          }
                          else
                          {
                            sd.Value = ps.properties[v.Value];
                            continue;
                          }
                        }
                      }
                      if (sd.Field == v.Key || sd.FieldDesc == v.Key)
                      {

                        if (ps.properties.ContainsKey(v.Value))
                        {

                          sd.Value = ps.properties[v.Value];
                          continue;
                        }

                      }
                    }
                  }

                  // When there is no ticket code, the same AccessCode fallback is used as in
                  // SyncSubjectData, but without fetching the full subject; a generated ticket
                  // string is the last resort.
                  Boolean SydevexTrigger = false;
                  if (String.IsNullOrEmpty(ss.TicketCode))
                  {
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(
                      psf => psf.ProjectSubjectFieldDesc == "AccessCode"))
                    {
                      SydevexTrigger = true;
                      if (ps != null && ps.access_code != null && ps.access_code.code != null)
                      {
                        ss.TicketCode = ps.access_code.code;
                      }
                      else if (ss.SubjectData["Access Code"].Value != null)
                      {
                        ss.TicketCode = ss.SubjectData["Access Code"].Value.ToString();
                      }

                    }

                  }
                  if (String.IsNullOrEmpty(ss.TicketCode))
                  {
                    SydevexTrigger = true;
                    ss.TicketCode = TicketGenerator.GenerateTicketString();
                  }
                  ss.FlagForMerge = true;
                  ss.DateModified = DateTime.Now;

                  // The insert, save and submit all run before SaveSubjectData, and the service ID
                  // is set after the submit.
                  FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.InsertOnSubmit(ss);
                  ss.Save();

                  FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                  ss.SaveSubjectData();
                  ss.SydevexSubjectID = ps.id;
                  // ReSydevex is first cleared, then set again if the ticket code was derived
                  // locally, as in SyncSubjectData.
                  ss.ReSydevex = false;
                  stats.SubjectsAdded++;

                  if (SydevexTrigger)
                    ss.ReSydevex = true;
                  if (fields.ContainsKey("Group Name") || fields.ContainsKey("Group Guid"))
                  {
                    string gName = null;
                    string gGuid = null;
                    if (fields.ContainsKey("Group Name"))
                      if (ps.properties.ContainsKey(fields["Group Name"]))
                        gName =
                          ps.properties[fields["Group Name"]];
                    if (fields.ContainsKey("Group Guid"))
                      if (ps.properties.ContainsKey(fields["Group Guid"]))
                        gGuid =
                          ps.properties[fields["Group Guid"]];

                    Group foundGroup = null;
                    // This block finds the local group matching the service's GUID or name and
                    // assigns the new subject to it.
                    foreach (Group g in FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups)
                    {
                      if ((gGuid != null && g.GroupGuid.ToString() == gGuid) || (gName != null && g.GroupDesc == gName))
                      {
                        foundGroup = g;
                        break;
                      }
                    }

                    if (foundGroup != null)
                    {

                      // The new subject is assigned to the matched group only when it is not
                      // already in that group's Subjects.
                      if (foundGroup.Subjects.Contains(ss) == false)
                      {
                        foundGroup.AssignSubject(ss);
                      }
                    }
                  }

                });
              }
            }
          }

          if (_backgroundWorker != null)
          {
            stats.LatestMessage = "Downloading subject data from SYDEVEX " + (i++) + " of " + originalcount;
            _backgroundWorker.ReportProgress(0, stats);
          }
        }
      }

      return true;
    }

    
    public bool DownloadImagesSYDEVEX(SYDEVEXSubjects allSubjects, BackgroundWorker _backgroundWorker, SYDEVEXDownloadStats stats)
    {
      // Photos are downloaded when any of the group, subject or primary photo sync preferences is
      // on.
      bool cloudDown = (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncGroupPhotos
        || FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncSubjectPhotos
        || FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncPrimaryPhotos);
      if (cloudDown)
      {
        SYDEVEXAlbumPhotos aresults =
          SydevexController.GetProjectImages(ApiRoot, AccessToken, FlowController.ProjectController.CurrentFlowProject,
            "Subject Photos");
        int i = 0;
        // Only photos with an upload_verified_at time are counted and processed.
        int originalcount = aresults.photos.Where(p => p.upload_verified_at.HasValue).ToList().Count;

        // imagesHandled makes the progress count go up once per distinct photo ID.
        List<string> imagesHandled = new List<string>();

        foreach (var image in aresults.photos.Where(p => p.upload_verified_at.HasValue).ToList())
        {
          if (!imagesHandled.Contains(image.id))
          {
            i += 1;
            imagesHandled.Add(image.id);
          }


          if (_backgroundWorker != null)
          {
            // Cancellation is checked before each photo. Breaking still sends the final progress
            // report below.
            if (_backgroundWorker.CancellationPending == true)
            {
              break;
            }
          }

          if (_backgroundWorker != null)
          {
            stats.LatestMessage = "Downloading images from SYDEVEX " + i + " of " + originalcount;
            _backgroundWorker.ReportProgress(0, stats);
          }
          // matchingSubjects holds every service subject whose photo list includes this photo. A
          // photo listed under no subject is skipped.
          List<SYDEVEXSubject> matchingSubjects = allSubjects.subjects.Where(s => s.photos.Any(p => p.id == image.id)).ToList();
          if (matchingSubjects == null || matchingSubjects.Count == 0)
          {
            continue;
          }
          // The local subject is looked up by the first match's service ID, then by its ticket
          // code through the cached dataFields. If neither finds a subject, the cache is null, or
          // the lookup throws, the photo is skipped.
          Subject FlowSub = FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s2 =>
            s2.SydevexSubjectID == matchingSubjects.FirstOrDefault().id);


          if (FlowSub == null)
          {
            try
            {
              if (dataFields != null)
              {
                FlowSub =
                  FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s2 =>
                    s2.TicketCode == matchingSubjects.FirstOrDefault()
                      .properties[dataFields["Ticket Code"]]);
                if (FlowSub == null)
                {
                  continue;
                }
              }
              else
              {
                continue;
              }
            }
            catch (Exception e)
            {
              continue;
            }
          }

          // A file name containing "GroupPhoto" is handled as a group photo when that preference
          // is on. With the preference off, such a photo falls through to the subject photo test
          // below.
          if (image.upload_file_name.Contains("GroupPhoto") &&
              FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncGroupPhotos)
          {
            // A photo whose ID is already on any local image is not downloaded again.
            if (FlowController.ProjectController.CurrentFlowProject.ImageList.FirstOrDefault(img2 =>
                  img2.SydevexSubjectImageID == image.id) == null)
            {
              string rfileURL = image.presigned_get;
              string localImageFileName = Path.GetFileName(image.upload_file_name);
              string lfileURL = Path.Combine(FlowController.ProjectController.CurrentFlowProject.ImageDirPath, localImageFileName);
              // On a name clash, a counter is added before the extension. If "a.jpg" exists the
              // file becomes "a_1.jpg", and if that exists too, "a_2.jpg".
              if (File.Exists(lfileURL))
              {
                int counter = 1;

                while (File.Exists(lfileURL))
                {
                  localImageFileName = Path.GetFileNameWithoutExtension(image.upload_file_name) + "_" + counter++ +
                                       Path.GetExtension(image.upload_file_name);
                  lfileURL = Path.Combine(FlowController.ProjectController.CurrentFlowProject.ImageDirPath, localImageFileName);
                }
              }
              // The file is fetched from the photo's presigned GET URL. A download error is not
              // caught in this method.
              using (var client = new WebClient())
              {
                client.DownloadFile(new Uri(rfileURL), lfileURL);
                stats.ImagesDownloaded++;
              }

              // Each matched local subject votes for the local group that contains it.
              Dictionary<Group, int> GroupCandidates = new Dictionary<Group, int>();

              GroupImage gi = null;

              
              foreach (var sub in matchingSubjects)
              {


                Subject FlowSub2 = FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => s.SydevexSubjectID == sub.id);

                if (FlowSub2 != null)
                {
                  Group CurrentGroup = FlowController.ProjectController.CurrentFlowProject.GroupList.FirstOrDefault(
                    g => g.Subjects.Any(s => s.SubjectID == FlowSub2.SubjectID));
                  if (CurrentGroup != null)
                  {
                    if (GroupCandidates.ContainsKey(CurrentGroup))
                    {
                      GroupCandidates[CurrentGroup]++;
                    }
                    else
                    {
                      GroupCandidates.Add(CurrentGroup, 1);
                    }
                  }

                }
              }

              // The group with the most votes wins, and ties keep the first group counted. For
              // example, A:2 and B:3 picks B. With no votes, the default pair has Value 0, so no
              // group image is made even though the file was downloaded.
              var CorrectGroup = GroupCandidates.FirstOrDefault();

              if (GroupCandidates.Count > 1)
              {
                //take the most popular group from the list
                foreach (KeyValuePair<Group,int> GroupCandidate in GroupCandidates)
                {
                  if (GroupCandidate.Value > CorrectGroup.Value)
                    CorrectGroup = GroupCandidate;
                }
              }


              if (CorrectGroup.Value > 0)
              {
                var Group = FlowController.ProjectController.CurrentFlowProject.GroupList.FirstOrDefault(
                  g => g.GroupGuid == CorrectGroup.Key.GroupGuid);

                // The new group image has a zero crop and orientation, and uses the file's local
                // name.
                gi = new GroupImage
                {
                  GroupImageGuid = Guid.NewGuid(),
                  FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid,
                  ImageFileName = localImageFileName,
                  ImageOriginalFileName = localImageFileName,
                  CropT = 0,
                  CropL = 0,
                  CropW = 0,
                  CropH = 0,
                  Orientation = 0,
                  DateAssigned = DateTime.Now
                };

                // The group image is submitted before AssignGroupImage runs, and again afterwards.
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImages.InsertOnSubmit(gi);
                FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(
                  DispatcherPriority.Normal,
                  new Action(
                    () =>
                    {
                      FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                    }));


                Group.AssignGroupImage(gi);
                FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(
                  DispatcherPriority.Normal,
                  new Action(
                    () =>
                    {
                      FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                    }));

                // Subject images tied to the new group image take the service photo ID and are
                // cleared from resending.
                foreach (
                  SubjectImage img in
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectImages.Where(sImg =>
                      sImg.GroupImageGuid == gi.GroupImageGuid))
                {
                  if (_backgroundWorker != null)
                  {
                    if (_backgroundWorker.CancellationPending == true)
                    {
                      break;
                    }
                  }
                  img.SydevexSubjectImageID = image.id;

                  img.ReSydevex = false;
                }
              }
            }
          }
          else if ((FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncSubjectPhotos ||
                    (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncPrimaryPhotos && matchingSubjects.Count == 1 && matchingSubjects[0].primary_photo_id == image.id)))
            //its a subject image
          {
            // Subject photos are handled when that preference is on, or when the primary photo
            // preference is on and the photo is the primary of its only matching subject.
            string localImageFileName = Path.GetFileName(image.upload_file_name);
            if (FlowController.ProjectController.CurrentFlowProject.ImageList.FirstOrDefault(img2 =>
                  img2.SydevexSubjectImageID == image.id) == null)
            {
              string rfileURL = image.presigned_get;
              string lfileURL = Path.Combine(FlowController.ProjectController.CurrentFlowProject.ImageDirPath, localImageFileName);
              if (File.Exists(lfileURL))
              {
                int counter = 1;

                while (File.Exists(lfileURL))
                {
                  localImageFileName = Path.GetFileNameWithoutExtension(image.upload_file_name) + "_" + counter++ +
                                       Path.GetExtension(image.upload_file_name);
                  lfileURL = Path.Combine(FlowController.ProjectController.CurrentFlowProject.ImageDirPath, localImageFileName);
                }
              }

              using (var client = new WebClient())
              {
                client.DownloadFile(new Uri(rfileURL), lfileURL);
                stats.ImagesDownloaded++;
              }

              // Each matched local subject receives the same downloaded file through AssignImage
              // on the main dispatcher. The image is found again by file name so that its service
              // ID and flags can be set.
              foreach (var sub in matchingSubjects)
              {
                if (_backgroundWorker != null)
                {
                  if (_backgroundWorker.CancellationPending == true)
                  {
                    break;
                  }
                }

                Subject FlowSub2 = FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => s.SydevexSubjectID == sub.id);
                if (FlowSub2 != null)
                {
                  FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(
                    DispatcherPriority.Normal,
                    new Action(
                      () =>
                      {
                        FlowSub2.AssignImage(localImageFileName, true,
                          image.photographer_external_id);

                        SubjectImage img = FlowSub2.SubjectImages.FirstOrDefault(img2 =>
                          img2.ImageFileName == localImageFileName);

                        FlowSub2.ReSydevex = false;
                        img.ReSydevex = false;
                        img.SydevexSubjectImageID = image.id;

                        // An image is marked primary only when exactly one service subject lists
                        // the photo and names it as its primary.
                        if (matchingSubjects.Count == 1 && matchingSubjects[0].primary_photo_id == image.id)
                        {
                          img.IsPrimary = true;
                        }

                        if (img != null)
                        {
                          img.SydevexSubjectImageID = image.id;
                          FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                        }
                      }));
                }
              }
            }
            else
            {
              // The photo is already local, so only the flags, the primary mark and the ID are
              // refreshed. The image is found by the service's upload file name, without any
              // suffix added during a download.
              foreach (var sub in matchingSubjects)
              {
                if (_backgroundWorker != null)
                {
                  if (_backgroundWorker.CancellationPending == true)
                  {
                    break;
                  }
                }

                Subject FlowSub2 = FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => s.SydevexSubjectID == sub.id);
                if (FlowSub2 != null)
                {
                  FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(
                    DispatcherPriority.Normal,
                    new Action(
                      () =>
                      {
                        SubjectImage img = FlowSub2.SubjectImages.FirstOrDefault(img2 =>
                          img2.ImageFileName == localImageFileName);
                        if (img != null)
                        {
                          FlowSub2.ReSydevex = false;
                          img.ReSydevex = false;
                          if (matchingSubjects.Count == 1 && matchingSubjects[0].primary_photo_id == image.id)
                          {
                            img.IsPrimary = true;
                          }
                          img.SydevexSubjectImageID = image.id;
                          FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                        }
                      }));
                }
              }
            }
          }
        }
        // A last progress report is sent after the loop, including after a cancel.
        if (_backgroundWorker != null)
        {
          stats.LatestMessage = "Downloading images from SYDEVEX " + i + " of " + originalcount;
          _backgroundWorker.ReportProgress(0, stats);
        }
      }
      return true;
    }
  }
}
