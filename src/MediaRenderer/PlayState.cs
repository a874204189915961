/*
 * Playback states a renderer can be in, including UnKnown.
 */
namespace DMCStack.MediaRenderer
{
    public enum PlayState
    {
        Play,
        Pause,
        Stopped,
        Transitioning,
        NoMediaPresent,
        UnKnown
    }
}
