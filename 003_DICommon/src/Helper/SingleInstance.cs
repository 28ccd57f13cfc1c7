using System.Threading;

namespace DICommon.Helper
{
    /// <summary>
    /// Tells whether another instance of the desktop client already runs on this session.
    /// </summary>
    public static class SingleInstance
    {
        private static Mutex mutex;

        /// <summary>
        /// The first call of the first instance takes a named mutex and keeps it for the life of the
        /// process; any later instance finds it taken.
        /// </summary>
        public static bool AlreadyRunning()
        {
            bool createdNew;
            mutex = new Mutex(true, DIConst.DIProcessName, out createdNew);
            return !createdNew;
        }
    }
}
