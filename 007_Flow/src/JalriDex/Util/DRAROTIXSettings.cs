/*
 * Holds one process-wide set of import settings (folder paths, JPEG compression and a render
 * flag), each looked up by key through GsRegUtil when the single instance is built. Callers reach
 * it through Instance, which creates it on first access.
 */
using Flow.GreenScreen.Util;

namespace JalriDex.Util
{
  public class DRAROTIXSettings
  {

    #region Static Instance Property

    protected static DRAROTIXSettings _instance;

    /// <summary>
    /// Get the static instance of DRAROTIXSettings
    /// </summary>
    public static DRAROTIXSettings Instance
    {
      get
      {
        // Built on the first read; every later read returns that same object, so the keys are
        // looked up only once.
        if (_instance == null)
        {
          _instance = new DRAROTIXSettings();
        }
        return _instance;
      }
    }

    #endregion

    #region Properties
        
    public string HotFolder
    {
      get;
      set;
    }

    public string BackgroundFolder
    {
      get;
      set;
    }

    public string OutFolder
    {
      get;
      set;
    }
    public string CompletedFolder
    {
      get;
      set;
    }

    public string AppDisplayName
    {
      get;
      set;
    }

    public bool RenderExternally
    {
      get;
      set;
    }

    public int JpegCompression
    {
      get;
      set;
    }

    #endregion



    public DRAROTIXSettings()
    {
      BackgroundFolder = GsRegUtil.GetStrValue("DRAROTIXBackgroundFolder", "C:\\");
      HotFolder = GsRegUtil.GetStrValue("DRAROTIXWatchFolder");
      OutFolder = GsRegUtil.GetStrValue("DRAROTIXOutFolder", "C:\\");
      JpegCompression = GsRegUtil.GetIntValue("DRAROTIXJpegCompression", 50); 

      // Has no key of its own and starts as the OutFolder string; assigning OutFolder later does
      // not change it.
      CompletedFolder = OutFolder;
      RenderExternally =  GsRegUtil.GetBoolValue("DRAROTIXRenderExternally", true);
      AppDisplayName = @"Green Screen Image Import";
    }
  }
}
