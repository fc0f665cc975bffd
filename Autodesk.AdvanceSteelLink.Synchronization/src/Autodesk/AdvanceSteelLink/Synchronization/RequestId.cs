namespace Autodesk.AdvanceSteelLink.Synchronization
{
    /// <summary>
    /// Request ID enumeration. Request ID signal type of sync object data in synchronizer dll
    /// </summary>
    public enum RequestId
    {
        /// <summary>
        /// Values start at 1, so a zero-initialized RequestId matches no member; the numbers after
        /// it follow in order from 2 to 8 and must keep that order.
        /// </summary>
        None = 1,       // No synchronization data
        Create,         // Sync create
        Delete,         // Sync delete
        Update,         // Sync update
        Resolve,        // Sync resolve
        PrepareStorage, // Sync storage prepare
        SaveStorage,    // Sync storage save
        /// <summary>
        /// This member is separate from Update and carries the value 8, while Update is 4.
        /// </summary>
        SyncUpdate      // Sync update
    }
}
