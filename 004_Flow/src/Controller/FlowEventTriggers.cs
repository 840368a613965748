namespace Flow.Controller
{
    /// <summary>
    /// The project event triggers (EventTriggerIDs of the EventTrigger table) that a barcode scan
    /// in capture checks.
    /// </summary>
    public static class FlowEventTriggers
    {
        public static class TriggerType
        {
            /// <summary>"Assign hot folder images after a search": a scanned ticket takes the hot folder images.</summary>
            public const int OnScanSubjectId = 6;

            /// <summary>"Show order entry after a search", after a scanned ticket.</summary>
            public const int OnScanSubjectIdShowOrderEntry = 7;

            /// <summary>"Show order entry after a search", after a scanned subject ID.</summary>
            public const int OnSearchSubjectId = 7;

            /// <summary>"Edit a subject created by a ticket scan": the new subject opens in edit mode.</summary>
            public const int OnNewSubject = 15;
        }
    }
}
