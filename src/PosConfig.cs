namespace MenuTester.models
{
    /// <summary>
    /// Settings read from config.json beside the exe; a missing file gives the defaults.
    /// </summary>
    public class PosConfig
    {
        public bool   Internal   { get; set; }
        public string posVersion { get; set; }
    }
}
