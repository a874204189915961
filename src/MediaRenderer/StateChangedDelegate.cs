/*
 * Handler signature for a state change, carrying a message and value.
 */
namespace DMCStack.MediaRenderer
{
    public delegate void StateChangedDelegate(string message, string value);
}
