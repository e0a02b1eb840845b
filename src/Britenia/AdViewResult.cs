namespace Britenia
{
    /// <summary>
    /// The outcome of a played ad, as the native side reports it.
    /// </summary>
    public sealed class AdViewResult
    {
        public AdViewResult(bool viewed)
        {
            Viewed = viewed;
        }

        public bool Viewed { get; private set; }
    }
}
