/*
 * Media server manager contract: presence and access checks, removal reports, lookup by UDN.
 */
namespace DMCStack.MediaServer
{
    public interface IServerManager
    {
        bool Present(string uniquename);

        bool CheckAccess(string uniquename);

        void ReportRemoval(Server server);

        Server GetActiveByUDN(string udn);

        Server FindByUDN(string udn);
    }
}
