/*
 * Plain data holder for one disk's name, total size and free space, stored as longs.
 */
namespace Events
{
    #region hdds

    public class Hdds
    {
        public string HddName { get; set; }
        public long HddTotalSize { get; set; }
        public long HddTotalFreeSpace { get; set; }
    }

    #endregion
}
