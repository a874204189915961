/*
 * Plain pair of a unique name and the display name shown for it.
 */
namespace DMCStack.Utils
{
    public class NameLookup
    {
        public string UniqueName { get; set; }
        public string DisplayName { get; set; }
    }
}
