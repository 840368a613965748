namespace Flow.Controller.Project
{
    /// <summary>
    /// The access code of a SYDEVEX subject, used as the Flow ticket code.
    /// </summary>
    public class SYDEVEXAccessCode
    {
        public string code { get; set; }
    }
}
