namespace DMCStack.Utils
{
    /// <summary>
    /// One entry of the icon mapping: wildcard patterns for model name and number, and the icon URI.
    /// </summary>
    public class RendererIcon
    {
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string Icon { get; set; }
    }
}
