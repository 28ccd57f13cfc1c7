namespace DICommon.DMS
{
    /// <summary>
    /// Error returned by the portal when versions cannot be added (deserialized from the JSON error message).
    /// </summary>
    public class AddVersionError
    {
    }
}
