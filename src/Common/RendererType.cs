/*
 * Kinds of renderer; LOCAL is the only value defined.
 */
namespace DMCStack.Common
{
    public enum RendererType
    {
        LOCAL
    }
}
