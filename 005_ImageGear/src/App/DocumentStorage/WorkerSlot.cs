using ImageGear.Web;

namespace App.DocumentStorage
{
    /// <summary>
    /// One place in the pool's list of a component type: which worker serves it, on which
    /// thread, and whether a request holds it.
    /// </summary>
    internal sealed class WorkerSlot
    {
        /// <summary>
        /// Index of the serving worker in the pool's worker list.
        /// </summary>
        internal int WorkerIndex { get; set; }

        /// <summary>
        /// Managed thread id of the serving worker; 0 while no thread is bound.
        /// </summary>
        internal int ThreadId { get; set; }

        /// <summary>
        /// True while a request holds this slot.
        /// </summary>
        internal bool InUse { get; set; }

        /// <summary>
        /// The component type of the list this slot belongs to.
        /// </summary>
        internal ComponentControl Control { get; set; }

        /// <summary>
        /// Index of this slot in its list.
        /// </summary>
        internal int SlotIndex { get; set; }

        /// <summary>
        /// Hands the slot back after a request that did not complete.
        /// </summary>
        /// <param name="keepReserved">True keeps the slot held; false frees it for the next request.</param>
        internal void ReleaseComponent(bool keepReserved)
        {
            InUse = keepReserved;
        }
    }
}
