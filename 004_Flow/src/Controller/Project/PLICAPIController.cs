/*
 * Holds the connection state that every SYDEVEX request in this class uses: the bearer token, the
 * API root, and the owning FlowController. It also gets listings of projects and
 * sub-organizations, and refreshes the token through the login dialog.
 */
using Flow.Controls.View.RecordDisplay;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Media;
using System.Windows.Threading;
using Rectangle = System.Drawing.Rectangle;
using Image = System.Drawing.Image;
using System.Web.Script.Serialization;
using NLog;
using Flow.View.Dialogs;
using System.Web;
using Size = System.Drawing.Size;
using Format = System.Drawing.Imaging.PixelFormat;
using System.Windows.Controls;

namespace Flow.Controller.Project
{
  public partial class PLICAPIController
  {
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    public string AccessToken { get; set; }
    public string ApiRoot { get; set; }

    /// <summary>
    /// Maps template field labels to field IDs. It is shared by subject upload, subject sync and
    /// image download, and is reset when the project changes.
    /// </summary>
    public Dictionary<string, string> dataFields { get; set; }

    /// <summary>
    /// The cached project response. CreateOrUpdateSYDEVEXSubject fetches it again when its ID
    /// differs from the current project's.
    /// </summary>
    private GetProjectResults ProjectResult { get; set; }

    public FlowController FlowController { get; set; }

    public PLICAPIController(string token, string apiroot, FlowController fc)
    {
      AccessToken = token;
      ApiRoot = apiroot;
      FlowController = fc;
    }

    public SYDEVEXProjects GetAllProjects()
    {
      // Includes the projects of sub-organizations. Returns null on a WebException.
      var request = (System.Net.HttpWebRequest) WebRequest.Create(ApiRoot + "/api/projects?traverse_sub_organizations=true");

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
      return js.Deserialize<SYDEVEXProjects>(text);
    }

    public void Login()
    {
      SydevexLogin sydevexLogin = new SydevexLogin(FlowController.ProjectController.FlowMasterDataContext, FlowController.ProjectController.CustomSettings.SydevexApiRoot, FlowController);
      sydevexLogin.ShowDialog();

      // The token is read back from the application preferences after the modal dialog closes.
      AccessToken = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
    
    }

    public SubOrgs GetAllSubOrgs()
    {
      // The organization ID comes from a separate /api/users/me call. A null ID becomes an empty
      // segment in this URL.
      string orgid = GetOrgID();
      var request = (System.Net.HttpWebRequest) WebRequest.Create(ApiRoot + @"/api/organizations/"+ orgid + "/organizations");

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
      return js.Deserialize<SubOrgs>(text);
    }
  }
}
