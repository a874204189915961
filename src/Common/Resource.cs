namespace DMCStack.Common
{
    /// <summary>
    /// One res entry of a library object.
    /// </summary>
    public class Resource
    {
        public string ProtocolInfo { get; set; }
        public string Url { get; set; }
        public string BitRate { get; set; }
        public string Duration { get; set; }
        public string Resolution { get; set; }
    }
}
