namespace RenviDex
{
    /// <summary>
    /// Whether the native side could read the music store's country code; 0 until it reports.
    /// </summary>
    public enum eStoreCountryCodeState
    {
        STORE_COUNTRY_ERROR_UNKNOWN = 0
    }
}
