using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// One SYDEVEX subject: its data fields by field id (properties), its access code and its photos.
    /// </summary>
    public class SYDEVEXSubject
    {
        public string id { get; set; }
        public Dictionary<string, string> properties { get; set; }
        public int photos_count { get; set; }
        public string primary_photo_id { get; set; }
        public SYDEVEXAccessCode access_code { get; set; }
        public List<SYDEVEXSubjectPhoto> photos { get; set; }
    }
}
