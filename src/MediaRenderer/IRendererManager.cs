/*
 * Renderer manager contract: resolution selector, presence and access checks, and removal reports.
 */
using DMCStack.Formats;

namespace DMCStack.MediaRenderer
{
    public interface IRendererManager
    {
        IResolutionSelector ResolutionSelector { get; }

        bool Present(string uniquename);

        bool CheckAccess(string uniquename);

        void ReportRemoval(Renderer renderer);
    }
}
