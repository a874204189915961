/*
 * Contract for choosing which Resolution of a playlist item a renderer uses.
 */
using DMCStack.Common;
using DMCStack.MediaRenderer;

namespace DMCStack.Formats
{
    public interface IResolutionSelector
    {
        Resolution GetBestResolution(Renderer renderer, PlayListItem item);
    }
}
