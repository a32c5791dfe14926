namespace SOLNOTEC.SDK.Host
{
    public static class CPLLCHConstantsNET
    {
        // No licence key is made here
        public const string androidLicenseKey = "";
    }
}
