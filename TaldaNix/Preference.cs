namespace TaldaNix
{
    /// <summary>
    /// The driver's filter name, matched against the endpoints' filter paths.
    /// </summary>
    public static class Preference
    {
        public static readonly string FILTER_NAME = "".ToLower();
    }
}
