namespace Flow.Lib.PropertySetter
{
    /// <summary>
    /// Values the activation service keeps with an activation key (the SYDEVEX account shared
    /// with the key).
    /// </summary>
    public class PropertySetterStore
    {
        public string ActivationKey { get; set; }
        public string SydevexToken { get; set; }
        public string SydevexUser { get; set; }
    }
}
