using Flow.Designer.Model.Project;
using NLog;
using System.Collections.Generic;

namespace Flow.Designer.Model
{
    /// <summary>
    /// Data about the subject currently shown while browsing subjects.
    /// </summary>
    public class SubjectsDesignerViewModel
    {
        /// <summary>
        /// Total amount of subjects in this BrowseSubjects grid set
        /// </summary>
        public int SubjectsCount { get; set; }
        /// <summary>
        /// Current record ndx in this BrowseSubjects grid set
        /// </summary>
        public int CurrentRecordNdx { get; set; }
        /// <summary>
        /// Field id to field value
        /// </summary>
        public Dictionary<string, string> CurrentRecordFields { get; set; }
        /// <summary>
        /// ImageTypeId to full image path
        /// </summary>
        public Dictionary<string, string> CurrentRecordImages { get; set; }

        /// <summary>
        /// How many proofs this subject had
        /// </summary>
        public int CurrentRecordProofCount { get; set; }

        public SubjectsDesignerViewModel() { }
        
    }
}
