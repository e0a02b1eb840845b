namespace Britenia
{
    /// <summary>
    /// How an ad is shown; sent to the native ShowAd as an int.
    /// </summary>
    public enum EAdDisplayMode
    {
        VR
    }
}
