namespace Flow.Controller
{
    /// <summary>
    /// Event trigger ids of a project (FlowProject.GetEventTriggerSetting) that start program
    /// actions. BeforeCaptureStart is the trigger that turns on auto print when Capture opens, the
    /// same trigger (3) LayoutPreviewController reads for auto print.
    /// </summary>
    public static class AppActionTriggers
    {
        public const int BeforeCaptureStart = 3;
    }
}
