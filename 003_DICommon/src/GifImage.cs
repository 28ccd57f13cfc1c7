using System.Windows.Controls;

namespace DICommon
{
    /// <summary>
    /// Loading image shown by the desktop client while a long action runs.
    /// </summary>
    public class GifImage : Image
    {
    }
}
