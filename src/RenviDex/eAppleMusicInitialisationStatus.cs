/*
 * Progress of Apple Music initialisation, from not started (0, the default) to complete.
 */
namespace RenviDex
{
    public enum eAppleMusicInitialisationStatus
    {
        NOT_INITIALISED = 0,
        INITIALISING = 1,
        COMPLETE = 2
    }
}
