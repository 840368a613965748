using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;

namespace Flow.Controller.Project
{
  /// <summary>
  /// The calls to the SYDEVEX web service that need no PLICAPIController: sign-in, organizations,
  /// projects, subjects, albums and photos. The service's address is CustomSettings.SydevexApiRoot
  /// and each call sends the bearer token stored in the preferences (or the one passed in).
  /// Reads return null when the service cannot be reached or refuses; the writes whose callers
  /// look at the error (updates, creates, verify) let the WebException through.
  /// </summary>
  public static class SydevexController
  {
    private static Logger logger = LogManager.GetCurrentClassLogger();

    private const string AcceptV1 = "application/vnd.sydevex.io.v1+json";
    private const string AcceptV2 = "application/vnd.sydevex.io.v2+json";

    #region Sign-in

    /// <summary>
    /// Sends the user's name and password; returns the service's answer as text (JSON with
    /// access_token), which the login dialog reads.
    /// </summary>
    public static string Authenticate(string userName, string password, string apiRoot)
    {
      string payload = "grant_type=password&username=" + HttpUtility.UrlEncode(userName) + "&password=" + HttpUtility.UrlEncode(password);
      return Send(apiRoot + "/oauth/token", "POST", null, AcceptV1, payload);
    }

    /// <summary>
    /// Shows the SYDEVEX login dialog; the token it stores is read from the preferences afterwards.
    /// </summary>
    public static bool Login(FlowProject flowProject, FlowController flowController, Window owner)
    {
      SydevexLogin sydevexLogin = new SydevexLogin(flowController.ProjectController.FlowMasterDataContext, flowController.ProjectController.CustomSettings.SydevexApiRoot, flowController);
      if (owner != null)
        sydevexLogin.Owner = owner;
      return sydevexLogin.ShowDialog() == true;
    }

    /// <summary>
    /// A SYDEVEX Match user is one signed in to SYDEVEX from Flow: a service address is set, a
    /// token is stored, and the service accepts the token.
    /// </summary>
    public static bool IsSydevexMatchUser(FlowController flowController)
    {
      if (flowController == null || flowController.ProjectController == null || flowController.ProjectController.CustomSettings == null)
        return false;
      string apiRoot = flowController.ProjectController.CustomSettings.SydevexApiRoot;
      string token = flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
      if (string.IsNullOrEmpty(apiRoot) || string.IsNullOrEmpty(token))
        return false;
      return GetMe(token, apiRoot) != null;
    }

    private static MeResults GetMe(string accessToken, string apiRoot)
    {
      return Get<MeResults>(apiRoot + "/api/users/me", accessToken, AcceptV1);
    }

    #endregion

    #region Organizations and projects

    /// <summary>
    /// The organizations under the signed-in user's organization.
    /// </summary>
    public static SubOrgs GetAllSubOrgs(FlowController flowController, string accessToken)
    {
      string apiRoot = ApiRoot(flowController);
      accessToken = Token(flowController, accessToken);
      MeResults me = GetMe(accessToken, apiRoot);
      if (me == null)
        return null;
      return Get<SubOrgs>(apiRoot + "/api/organizations/" + me.organization_id + "/organizations", accessToken, AcceptV2);
    }

    /// <summary>
    /// Creates an organization (a school) under the user's organization, named name, or after the
    /// local organization when name is empty.
    /// </summary>
    public static SubOrg CreateSubOrg(FlowProject flowProject, FlowController flowController, string name, Organization organization)
    {
      string apiRoot = ApiRoot(flowController);
      string accessToken = Token(flowController, null);
      MeResults me = GetMe(accessToken, apiRoot);
      if (me == null)
        return null;
      if (string.IsNullOrEmpty(name) && organization != null)
        name = organization.OrganizationName;
      string payload = "organization[name]=" + HttpUtility.UrlEncode(name);
      string text = Send(apiRoot + "/api/organizations/" + me.organization_id + "/organizations", "POST", accessToken, AcceptV2, payload);
      return Deserialize<PostSubOrgResults>(text).organization;
    }

    public static OrgProjects GetAllOrgProjects(FlowController flowController, string organizationID)
    {
      return Get<OrgProjects>(ApiRoot(flowController) + "/api/organizations/" + organizationID + "/projects", Token(flowController, null), AcceptV2);
    }

    /// <summary>
    /// Creates the project in the organization, named after the Flow project unless a name is
    /// given; returns its ID. Throws when the service refuses (for example a name in use).
    /// </summary>
    public static string CreateProject(FlowProject flowProject, FlowController flowController, string organizationID, string name)
    {
      string payload = "organization_id=" + HttpUtility.UrlEncode(organizationID);
      payload += "&project[name]=" + HttpUtility.UrlEncode(name ?? flowProject.FlowProjectName);
      string text = Send(ApiRoot(flowController) + "/api/projects", "POST", Token(flowController, null), AcceptV2, payload);
      return Deserialize<GetProjectResults>(text).project.id;
    }

    public static bool RenameProject(FlowProject flowProject, FlowController flowController, string projectID, string newName)
    {
      try
      {
        Send(ApiRoot(flowController) + "/api/projects/" + projectID, "PATCH", Token(flowController, null), AcceptV2, "project[name]=" + HttpUtility.UrlEncode(newName));
        return true;
      }
      catch (WebException ex)
      {
        logger.Error("SYDEVEX rename project failed: " + ex.Message);
        return false;
      }
    }

    public static bool DeleteProject(FlowController flowController, string projectID)
    {
      try
      {
        Send(ApiRoot(flowController) + "/api/projects/" + projectID, "DELETE", Token(flowController, null), AcceptV2, null);
        return true;
      }
      catch (WebException ex)
      {
        logger.Error("SYDEVEX delete project failed: " + ex.Message);
        return false;
      }
    }

    public static GetProjectResults GetProjectData(string accessToken, string projectID, string apiRoot)
    {
      return Get<GetProjectResults>(apiRoot + "/api/projects/" + projectID, accessToken, AcceptV2);
    }

    /// <summary>
    /// Maps each subject field label of the template to its ID.
    /// </summary>
    public static Dictionary<string, string> GetProjectTemplateDataFields(string accessToken, string projectTemplateID, string apiRoot)
    {
      GetProjectTemplateResults result = Get<GetProjectTemplateResults>(apiRoot + "/api/project-templates/" + projectTemplateID, accessToken, AcceptV1);
      if (result == null || result.project_template == null || result.project_template.subject_fields == null)
        return null;
      Dictionary<string, string> fields = new Dictionary<string, string>();
      foreach (GetProjectTemplateResultsSubjectField field in result.project_template.subject_fields)
      {
        fields[field.effective_label] = field.id;
      }
      return fields;
    }

    #endregion

    #region Subjects

    public static SYDEVEXSubjects GetSubjects(string projectID, string accessToken, string apiRoot)
    {
      if (string.IsNullOrEmpty(projectID))
        return null;
      return Get<SYDEVEXSubjects>(apiRoot + "/api/projects/" + projectID + "/subjects", accessToken, AcceptV2);
    }

    /// <summary>
    /// Creates a subject from the form payload; returns its ID.
    /// </summary>
    public static string PostSubjectData(string accessToken, string payload, string projectID, string apiRoot)
    {
      string text = Send(apiRoot + "/api/projects/" + projectID + "/subjects", "POST", accessToken, AcceptV2, payload);
      SYDEVEXSubjectContainer result = Deserialize<SYDEVEXSubjectContainer>(text);
      return result == null || result.subject == null ? null : result.subject.id;
    }

    /// <summary>
    /// Throws the service's error (a 404 when the subject is gone), which the caller reads.
    /// </summary>
    public static bool UpdateSubjectData(string accessToken, string payload, string projectID, string apiRoot, string subjectID)
    {
      Send(apiRoot + "/api/subjects/" + subjectID, "PATCH", accessToken, AcceptV2, payload);
      return true;
    }

    /// <summary>
    /// Deletes on the service the subjects deleted here; each one done (or already gone there)
    /// loses its SYDEVEX ID so it is not sent again.
    /// </summary>
    public static void SyncDeletedSubjects(FlowProject flowProject, string accessToken, string apiRoot, BackgroundWorker worker)
    {
      List<DeletedSubject> deleted = flowProject.FlowProjectDataContext.DeletedSubjects.Where(d => d.SydevexSubjectID != null && d.SydevexSubjectID != "").ToList();
      int i = 0;
      foreach (DeletedSubject d in deleted)
      {
        if (worker != null)
          worker.ReportProgress(++i * 100 / deleted.Count);
        if (DeleteOnService(apiRoot + "/api/subjects/" + d.SydevexSubjectID, accessToken))
          d.SydevexSubjectID = null;
      }
      if (deleted.Count > 0)
        flowProject.FlowProjectDataContext.SubmitChanges();
    }

    /// <summary>
    /// Takes off their subjects on the service the photos whose subject images were deleted here,
    /// and marks them RemovedFromSydevex.
    /// </summary>
    public static void SyncDeletedSubjectImagess(FlowProject flowProject, string accessToken, string apiRoot, BackgroundWorker worker)
    {
      List<DeletedSubjectImage> deleted = flowProject.FlowProjectDataContext.DeletedSubjectImages.Where(d => d.SydevexSubjectImageID != null && d.SydevexSubjectImageID != "" && !d.RemovedFromSydevex).ToList();
      int i = 0;
      foreach (DeletedSubjectImage d in deleted)
      {
        if (worker != null)
          worker.ReportProgress(++i * 100 / deleted.Count);
        string url = apiRoot + "/api/subject-photo-assignments?subject_id=" + HttpUtility.UrlEncode(d.SydevexSubjectID) + "&photo_id=" + HttpUtility.UrlEncode(d.SydevexSubjectImageID);
        if (DeleteOnService(url, accessToken))
          d.RemovedFromSydevex = true;
      }
      if (deleted.Count > 0)
        flowProject.FlowProjectDataContext.SubmitChanges();
    }

    #endregion

    #region Albums and photos

    public static GetAlbumsResults GetAlbums(string accessToken, string apiRoot, string projectID)
    {
      return Get<GetAlbumsResults>(apiRoot + "/api/projects/" + projectID + "/albums", accessToken, AcceptV2);
    }

    /// <summary>
    /// Creates an album from the form payload (name, parent project, tags); returns its ID, or
    /// null when the service refuses.
    /// </summary>
    public static string CreateAlbum(string accessToken, string payload, string apiRoot)
    {
      try
      {
        PostAlbumResult result = Deserialize<PostAlbumResult>(Send(apiRoot + "/api/albums", "POST", accessToken, AcceptV2, payload));
        return result == null || result.album == null ? null : result.album.id;
      }
      catch (WebException ex)
      {
        logger.Error("SYDEVEX create album failed: " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// The photos of the project's album of that name (none when there is no such album).
    /// </summary>
    public static SYDEVEXAlbumPhotos GetAlbumImages(string apiRoot, string accessToken, FlowProject flowProject, string albumName)
    {
      GetAlbumsResults albums = GetAlbums(accessToken, apiRoot, flowProject.SydevexProjectID);
      PostAlbumResultAlbum album = albums == null || albums.albums == null ? null : albums.albums.FirstOrDefault(a => a.name == albumName);
      if (album == null)
        return new SYDEVEXAlbumPhotos { photos = new List<SYDEVEXAlbumPhoto>() };
      SYDEVEXAlbumPhotos photos = Get<SYDEVEXAlbumPhotos>(apiRoot + "/api/albums/" + album.id + "/photos", accessToken, AcceptV2);
      if (photos != null && photos.photos == null)
        photos.photos = new List<SYDEVEXAlbumPhoto>();
      return photos;
    }

    /// <summary>
    /// The project's photos in the album of that name, with their download addresses.
    /// </summary>
    public static SYDEVEXAlbumPhotos GetProjectImages(string apiRoot, string accessToken, FlowProject flowProject, string albumName)
    {
      return GetAlbumImages(apiRoot, accessToken, flowProject, albumName);
    }

    /// <summary>
    /// Creates a photo record in the album from the form payload; the answer holds the form to
    /// post the file with. Null when the service refuses.
    /// </summary>
    public static CreateImageResults CreateImage(string accessToken, string payload, string albumID, string apiRoot)
    {
      try
      {
        return Deserialize<CreateImageResults>(Send(apiRoot + "/api/albums/" + albumID + "/photos", "POST", accessToken, AcceptV2, payload));
      }
      catch (WebException ex)
      {
        logger.Error("SYDEVEX create image failed: " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Updates a photo's data (its crop); throws the service's error (a 404 when the photo is
    /// gone), which the caller reads.
    /// </summary>
    public static CreateImageResults UpdateImageData(string accessToken, string photoID, string albumID, string apiRoot, string payload)
    {
      return Deserialize<CreateImageResults>(Send(apiRoot + "/api/photos/" + photoID, "PATCH", accessToken, AcceptV2, payload));
    }

    /// <summary>
    /// Asks the service to check the file it received for the photo; throws when it has none.
    /// </summary>
    public static void VerifyUploadedFile(string accessToken, string apiRoot, string photoID)
    {
      Send(apiRoot + "/api/photos/" + photoID + "/verify-upload", "POST", accessToken, AcceptV2, "");
    }

    /// <summary>
    /// Links a photo to a subject, as its primary photo when asked; throws when refused.
    /// </summary>
    public static void MakePhotoAssignment(string apiRoot, string accessToken, string sydevexSubjectID, string sydevexPhotoID, bool isPrimary)
    {
      string payload = "subject_photo_assignment[subject_id]=" + HttpUtility.UrlEncode(sydevexSubjectID);
      payload += "&subject_photo_assignment[photo_id]=" + HttpUtility.UrlEncode(sydevexPhotoID);
      if (isPrimary)
        payload += "&is_primary=true";
      Send(apiRoot + "/api/subject-photo-assignments", "POST", accessToken, AcceptV2, payload);
    }

    /// <summary>
    /// Posts a file as multipart form data to a presigned address: the given fields first, then
    /// the file under fileField. Returns the status the storage answers.
    /// </summary>
    public static HttpStatusCode HttpUploadFile(string url, string file, string fileField, string contentType, List<ImageUploadHeader> fields)
    {
      string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
      byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
      request.ContentType = "multipart/form-data; boundary=" + boundary;
      request.Method = "POST";
      request.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
      request.KeepAlive = true;

      using (Stream rs = request.GetRequestStream())
      {
        if (fields != null)
        {
          foreach (ImageUploadHeader field in fields)
          {
            rs.Write(boundaryBytes, 0, boundaryBytes.Length);
            byte[] fieldBytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"" + field.header + "\"\r\n\r\n" + field.value);
            rs.Write(fieldBytes, 0, fieldBytes.Length);
          }
        }
        rs.Write(boundaryBytes, 0, boundaryBytes.Length);
        byte[] headerBytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + Path.GetFileName(file) + "\"\r\nContent-Type: " + contentType + "\r\n\r\n");
        rs.Write(headerBytes, 0, headerBytes.Length);
        using (FileStream fs = File.OpenRead(file))
        {
          fs.CopyTo(rs);
        }
        byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
        rs.Write(trailer, 0, trailer.Length);
      }

      try
      {
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
          return response.StatusCode;
        }
      }
      catch (WebException ex)
      {
        HttpWebResponse response = ex.Response as HttpWebResponse;
        if (response == null)
          throw;
        logger.Error("SYDEVEX file upload refused: " + (int)response.StatusCode);
        return response.StatusCode;
      }
    }

    #endregion

    #region Requests

    private static string ApiRoot(FlowController flowController)
    {
      return flowController.ProjectController.CustomSettings.SydevexApiRoot;
    }

    private static string Token(FlowController flowController, string accessToken)
    {
      if (!string.IsNullOrEmpty(accessToken))
        return accessToken;
      return flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
    }

    /// <summary>
    /// A GET whose answer is read as T; null when the service cannot be reached or refuses.
    /// </summary>
    private static T Get<T>(string url, string accessToken, string accept) where T : class
    {
      try
      {
        return Deserialize<T>(Send(url, "GET", accessToken, accept, null));
      }
      catch (WebException ex)
      {
        logger.Error("SYDEVEX request failed: " + url + " - " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Sends one request (the payload as a form body when given) and returns the answer's text.
    /// </summary>
    private static string Send(string url, string method, string accessToken, string accept, string payload)
    {
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
      request.Method = method;
      request.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
      request.Accept = accept;
      // The sign-in check runs while Flow starts, so an unreachable service must not hold it up
      // for long.
      request.Timeout = 15000;
      if (!string.IsNullOrEmpty(accessToken))
        request.Headers.Add("Authorization: Bearer " + accessToken);
      if (payload != null)
      {
        request.ContentType = "application/x-www-form-urlencoded";
        byte[] body = Encoding.UTF8.GetBytes(payload);
        request.ContentLength = body.Length;
        using (Stream rs = request.GetRequestStream())
        {
          rs.Write(body, 0, body.Length);
        }
      }
      using (WebResponse response = request.GetResponse())
      using (StreamReader sr = new StreamReader(response.GetResponseStream()))
      {
        return sr.ReadToEnd();
      }
    }

    private static T Deserialize<T>(string text) where T : class
    {
      if (string.IsNullOrEmpty(text))
        return null;
      JavaScriptSerializer js = new JavaScriptSerializer();
      js.MaxJsonLength = Int32.MaxValue;
      return js.Deserialize<T>(text);
    }

    private static bool DeleteOnService(string url, string accessToken)
    {
      try
      {
        Send(url, "DELETE", accessToken, AcceptV2, null);
        return true;
      }
      catch (WebException ex)
      {
        HttpWebResponse response = ex.Response as HttpWebResponse;
        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
          return true;
        logger.Error("SYDEVEX delete failed: " + url + " - " + ex.Message);
        return false;
      }
    }

    #endregion
  }
}
