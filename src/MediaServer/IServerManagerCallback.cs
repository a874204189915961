/*
 * Callbacks for media servers added, removed and search completion.
 */
namespace DMCStack.MediaServer
{
    public interface IServerManagerCallback
    {
        void ServerAdded(Server server);

        void ServerRemoved(Server server);

        void ServerSearchComplete();
    }
}
