/*
 * Error kinds: a generic failure or an unsupported media format.
 */
namespace DMCStack.MediaRenderer
{
    public enum StandardError
    {
        Generic,
        FormatNotSupported
    }
}
