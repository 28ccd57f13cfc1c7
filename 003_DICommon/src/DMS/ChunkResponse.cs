namespace DICommon.DMS
{
    /// <summary>
    /// Portal answer to one chunk of a chunked upload (JSON names).
    /// </summary>
    public class ChunkResponse
    {
        public string offset { get; set; }

        public string uploadId { get; set; }
    }
}
