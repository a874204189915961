/*
 * Prints a console report on one media server and one renderer. The two UDNs come from the first
 * two arguments or from built-in defaults, and the settings singleton is read before either
 * lookup. ServerManager and RendererManager each look up their device by UDN. When a device is
 * returned, its properties and the manager's CheckAccess result are printed; otherwise only a
 * notice is printed.
 */
using System;
using DMCStack.MediaRenderer;
using DMCStack.MediaServer;
using DMCStack.Utils;

namespace DMCStack.Example
{
    /// <summary>
    /// Loads the user's settings, looks up a media server and a renderer by UDN and prints what the
    /// library reports of them. Usage: Example.exe [server UDN] [renderer UDN]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Each argument is optional on its own: with one argument only the server UDN changes
            // and the renderer keeps its default.
            string serverUDN = args.Length > 0 ? args[0] : "uuid:5f8e0b7a-1c2d-4e3f-9a0b-00000000d002";
            string rendererUDN = args.Length > 1 ? args[1] : "uuid:5f8e0b7a-1c2d-4e3f-9a0b-00000000d001";

            UserSettings settings = UserSettings.Instance;
            Console.WriteLine("Settings: {0}", settings.AppSettingsFileName);

            ServerManager servers = new ServerManager();
            Server server = servers.FindByUDN(serverUDN);
            // A null result is handled as no device found, so properties are read only when a
            // server came back; the renderer lookup below follows the same pattern.
            if (server == null)
                Console.WriteLine("No media server found for {0}", serverUDN);
            else
                Console.WriteLine("Server: {0}, model {1}, address {2}, reachable {3}",
                    server.Name, server.ModelName, server.IPAddress, servers.CheckAccess(serverUDN));

            RendererManager renderers = new RendererManager();
            Renderer renderer = renderers.FindByUDN(rendererUDN);
            if (renderer == null)
                Console.WriteLine("No renderer found for {0}", rendererUDN);
            else
                Console.WriteLine("Renderer: {0}, {1}, address {2}, reachable {3}, volume {4}..{5}",
                    renderer.Name, renderer.Description, renderer.IPAddress,
                    renderers.CheckAccess(rendererUDN), renderer.MinVolume, renderer.MaxVolume);
        }
    }
}
