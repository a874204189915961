/*
 * Callbacks for renderers being added or removed and a finished search.
 */
namespace DMCStack.MediaRenderer
{
    public interface IRendererManagerCallback
    {
        void RendererAdded(Renderer renderer);

        void RendererRemoved(Renderer renderer);

        void RendererSearchComplete();
    }
}
