namespace DICommon
{
    /// <summary>
    /// Result of DIUtility.CompareVersions: the first version compared with the second.
    /// </summary>
    public enum VersionComparator
    {
        Lower,
        Equal,
        Greater
    }
}
