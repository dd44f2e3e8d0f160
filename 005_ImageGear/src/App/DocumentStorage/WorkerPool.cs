using System;
using System.Threading;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Web;

using Annotations.Marks;
using App.Layout;
using Drawing.Resources;
using ImageGear.Web;

namespace App.DocumentStorage
{
    
    /// <summary>
    /// This class has several threads, each tied to an event.
    /// Requests for a component are queued and forwarded
    /// to one thread of a set of threads.
    ///
    /// Locking discipline:
    /// The acquire and shutdown functions use the object syncRoot as a first order 
    /// of mutual exclusion.
    /// </summary>


    internal sealed class WorkerPool : IDisposable
    {

        #region Public Members


        /// <summary>
        /// Class Factory - First entity to be called from non-static space.
        /// This function creates, maintains, and returns a handle to the pool.
        /// </summary>
        /// <returns>Worker pool</returns>
        internal static WorkerPool GetInstance()
        {
            // The null check runs again inside the lock because another thread may have created
            // the pool between the first check and taking the lock.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new WorkerPool();
                        domain = AppDomain.CurrentDomain;
                        // This is registered only when a new instance is created, so each pool
                        // subscribes to the unload event once.
                        domain.DomainUnload += new EventHandler(OnDomainUnload);

                        if (logger != null)
                        {
                            if (logger.IsEnabled(SourceLevels.Information))
                                logger.TraceInformation("GetSessionResourcePool() - created new unmanaged resource pool.");
                        }

                        // The result is stored once and passed to every ComponentWorker created
                        // afterwards.
                        initialized = LicenseInitializer.EnsureInitialized();
                    }
                }
            }

            // This only logs when creation left no instance; in the normal path instance is set
            // and nothing is traced.
            if ((logger != null) && (logger.IsEnabled(SourceLevels.Error)) && (instance == null))
            {
                string s;
                s = string.Format(CultureInfo.InvariantCulture,
                    "GetSessionResourcePool() - Created NO UnManaged resource pool.  {0}",
                    initialized.ToString(CultureInfo.InvariantCulture));
                logger.TraceError(0, s);

            }


            return instance;
        }

        #endregion  // public members

        #region Private Members

        private static int slotSize;

        private static int threadCount;

        private static int capacity;

        private static int activeCount;

        private static List<WorkerSlot> pdfSlots;

        private static List<WorkerSlot> imageSlots;

        private static List<WorkerSlot> componentSlots;

        private static List<ComponentWorker> workers;

        private static List<Thread> threads;

        private static AutoResetEvent[] workerEvents;

        private static WorkerPool instance;

        private static AutoResetEvent availableEvent;

        private static Logger logger;

        ~WorkerPool()
        {
            // ensure cleanup

            DisposeCore(false);
        }

        private static bool initialized = false;

        public static Logger GetLogger()
        {
            return logger;
        }

        internal static void SetSlotSize(int size)
        {
            slotSize = size;
            // capacity bounds the worker lists and the event array, e.g. 8 slots × 2 products =
            // 16. The arrays are sized on the first CreateWorker call, so a later change does not
            // resize them.
            capacity = slotSize * productCount;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="WorkerPool"/> class.
        /// This is a class constructor never called from outside of this class.
        /// External access to this class is exclusively through the class factory
        /// function GetInstance().
        /// </summary>
        private WorkerPool()
        {
            try
            {
                // externally queried parameters

                productCount = 0;

                string setting = ConfigurationManager.AppSettings["ImageGear19.Web:UsePdfXpress"]; 

                // productCount counts the configured settings that are non-empty, so it ranges
                // from 0 to 2.
                if (!String.IsNullOrEmpty(setting)) productCount++;

                setting = ConfigurationManager.AppSettings[StringDecryptor.Decrypt(454671087)];

                if (!String.IsNullOrEmpty(setting)) productCount++;
            }

                catch{}

            finally 
            {

                // The finally block runs even when reading configuration throws, so these defaults
                // are always set. productCount keeps whatever it had counted before the exception.
                threadCount = 0;                     // number of service threads
                slotSize = 8;                    // maintain 8 concurrent threads
                // When neither setting is present, productCount is 0 and capacity is 0.
                capacity = slotSize * productCount;             // scale up.

                // internally maintained state

                availableEvent = new AutoResetEvent(false);  // Un-Signaled State.  Main thread will Block
                                                // on this while waiting for threads.

                logger = Logger.GetInstance();
            }

        }

        private static int productCount = 0;

        private static object syncRoot = new object();

        private static AppDomain domain = null;

        private static bool shuttingDown = false;

        /// <summary>
        /// This function is called when the .net App
        /// Domain unloads and must handle deleting all threads
        /// and resources when the application ends.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private static void OnDomainUnload(object sender, EventArgs e)
        {
            ShutdownWorkers();
            instance = null;
        }

        /// <summary>
        /// Replaces the worker at the given index with a new worker
        /// and starts its thread.
        /// </summary>
        /// <param name="workerIndex">Worker index.</param>
        /// <param name="control">Component type.</param>
        /// <param name="slotIndex">Slot index.</param>
        internal static void StartWorkerThread(int workerIndex, ComponentControl control, int slotIndex)
        {
            ComponentWorker worker;
            WorkerSlot slot;
            // The loop body always ends in break, so it only logs once.
            while (true)
            {

              if (logger.IsEnabled(SourceLevels.Information))
              {
                  logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                                  "SessionUnmanagedResourcePool.ReAttemptSecondaireThread() " +
                                  "- thread -{0}- Re-Attempt Secondaire Thread",
                                  workerIndex));
              }

              break;
              
            }

            // The worker index must already exist in workers, threads and workerEvents, because
            // entries are overwritten here and never added.
            slot = null;

            worker = new ComponentWorker(workerEvents[workerIndex],
                               control,
                               slotIndex,
                               workerIndex,
                               initialized);

            // link up worker to the callback function

            worker.AddEventHandler(new ComponentEventHandler(OnWorkerReturned));

            // The old worker at this index is replaced; its thread entry is overwritten on the
            // next line.
            workers[workerIndex] = worker;

            threads[workerIndex] = new Thread(new ThreadStart(worker.RunWorkerLoop));

            threads[workerIndex].Start();

            // The slot is looked up only after the thread has started, so ManagedThreadId is
            // available.
            slot = SelectSlot(control, slotIndex);

            slot.WorkerIndex = workerIndex;

            slot.ThreadId = threads[workerIndex].ManagedThreadId;

            worker.ThreadIdentity = slot.ThreadId;

            // Clearing InUse lets GetOrCreateSlot hand this slot to the next request, now served
            // by the new thread.
            slot.InUse = false;
        }

        /// <summary>
        /// Looks up the slot of the given component type.
        /// </summary>
        /// <param name="control">Component type.</param>
        /// <param name="slotIndex">Slot index.</param>
        /// <returns>Worker slot</returns>
        internal static WorkerSlot SelectSlot
            (ComponentControl control,                    
             int slotIndex)
        {

            WorkerSlot slot = null;

            // ImageComponent, ImagXpress and any other value share componentSlots; only
            // DrarivanImage and PdfXpress have their own lists.
            switch (control)
            {
            case ComponentControl.ImageComponent:
                slot = componentSlots[slotIndex];
                break;


            case ComponentControl.DrarivanImage:
                slot = imageSlots[slotIndex];
                break;

            case ComponentControl.ImagXpress:
                slot = componentSlots[slotIndex];
                break;

            case ComponentControl.PdfXpress:
                slot = pdfSlots[slotIndex];
                break;

            default:
                slot = componentSlots[slotIndex];
                break;
            }

            return slot;
        }

        /// <summary>
        /// Searches the pool and returns the next available worker.
        ///
        /// When the pool approaches saturation, new requests wait
        /// here until previous requests are completed.
        /// </summary>
        /// <param name="control">Component type.</param>
        /// <param name="requestId">Request Id.</param>
        /// <returns>
        /// Worker, or null.
        /// </returns>
        internal static ComponentWorker AcquireWorker
            (ComponentControl control,
             long requestId)
        {

            // The lock is held while waiting on availableEvent, so other callers queue on the
            // lock. OnWorkerReturned takes it only to start a replacement worker, so it can still
            // decrement and signal.
            lock (syncRoot)
            {
                ComponentWorker worker = null;

                // After five null results from CreateWorker the caller gets null.
                int attempts = 5;

                while (worker == null)
                {

                    // This is checked on each pass, so a waiter that wakes during shutdown returns
                    // null.
                    if (shuttingDown) return null;

                    while (activeCount >= slotSize) availableEvent.WaitOne();

                    try
                    {
                        // CreateWorker can sleep in a loop until an existing worker is idle.
                        worker = CreateWorker(control);    // may block here.

                        if (logger.IsEnabled(SourceLevels.Verbose))
                        {
                            logger.TraceVerbose(string.Format(CultureInfo.InvariantCulture,
                                "SessionUnmanagedResourcePool.GetSessionResourcePool - Allocating session unmanaged resource pool... {0}:{1}",
                                requestId, activeCount));
                        }

                        if (worker != null) return worker;

                        if (logger != null)
                        {
                            if (logger.IsEnabled(SourceLevels.Warning))
                                logger.TraceWarning(
                                0,
                                string.Format(CultureInfo.InvariantCulture,
                                "SessionUnmanagedResourcePool.GetSessionResourcePool - retrying...{0}+{1}",
                                activeCount, slotSize));
                        }

                        // The counter reaches zero on the fifth failed attempt.
                        if (--attempts <= 0)
                            return null;

                    }
                    catch (Exception ex)
                    {
                        if (logger != null)
                        {
                            logger.TraceError(0, string.Format(CultureInfo.InvariantCulture,
                                "SessionUnmanagedResourcePool.GetSessionResourcePool - err {0}", ex.Message));
                        }
                        // Any exception ends the loop, and the method returns null.
                        break;
                    }
                }

            } // end lock

            return null;
        }

        /// <summary>
        /// Takes a slot of the given component type and returns the worker
        /// serving it, starting a new worker thread where needed.
        /// </summary>
        /// <param name="control">Component type.</param>
        /// <returns>Worker, or null.</returns>
        internal static ComponentWorker CreateWorker(ComponentControl control)
        {
            WorkerSlot slot = null;
            slot = GetOrCreateSlot(control);

            // The first call builds the lists with room for capacity entries. The first worker
            // always gets index 0 and event 0.
            if (threads == null)
            {
                // first service thread

                threadCount++;
                // activeCount counts handed-out workers that have not yet returned.
                // OnWorkerReturned lowers it.
                Interlocked.Increment(ref activeCount);
                threads = new List<Thread>(capacity);
                workers = new List<ComponentWorker>(capacity);
                workerEvents = new AutoResetEvent[Math.Max(capacity, 1)];
                AutoResetEvent firstEvent = new AutoResetEvent(false);
                workerEvents[0] = firstEvent;

                ComponentWorker first = new ComponentWorker(firstEvent, control, slot.SlotIndex, 0, initialized);
                first.AddEventHandler(new ComponentEventHandler(OnWorkerReturned));
                workers.Add(first);
                threads.Add(new Thread(new ThreadStart(first.RunWorkerLoop)));
                threads[0].Start();

                slot.WorkerIndex = 0;
                slot.ThreadId = threads[0].ManagedThreadId;
                first.ThreadIdentity = slot.ThreadId;

                if (logger != null && logger.IsEnabled(SourceLevels.Information))
                {
                    logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                        StringDecoder2.GetString(454671097),
                        slot.ThreadId, activeCount, threadCount, slotSize));
                }

                // On this path the slot from GetOrCreateSlot is bound to thread 0. A null slot is
                // not checked before this point.
                return first;
            }

            // A null slot means the list for this component type already holds slotSize slots, all
            // in use.
            if (slot == null)
            {
                if (logger != null && logger.IsEnabled(SourceLevels.Information))
                {
                    logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                        StringDecryptor.Decrypt(454671080),
                        activeCount, threadCount, slotSize));
                }

                return null;
            }

            // A non-zero ThreadId means the slot is already bound to a running worker, which is
            // reused instead of starting a thread.
            if (slot.ThreadId != 0)
            {
                // the slot already has a worker

                Interlocked.Increment(ref activeCount);
                // The increment is made before the lookup, so the null path below must undo it.
                ComponentWorker existing = workers[slot.WorkerIndex];

                if (existing == null)
                {
                    // This undoes the increment above so activeCount still matches the outstanding
                    // workers.
                    Interlocked.Decrement(ref activeCount);

                    if (logger != null && logger.IsEnabled(SourceLevels.Information))
                    {
                        logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                            StringDecoder.DecodeString(454671097),
                            activeCount, threadCount, slotSize));
                    }

                    return null;
                }

                // This polls every 10 ms until the worker reports no active work. The pool lock
                // taken in AcquireWorker stays held the whole time.
                while (existing.ActiveCount > 0)
                {
                    if (logger != null && logger.IsEnabled(SourceLevels.Information))
                    {
                        logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                            StringDecoder2.GetString(454671098),
                            slot.ThreadId, activeCount, threadCount, slotSize));
                    }

                    Thread.Sleep(10);
                }

                if (logger != null && logger.IsEnabled(SourceLevels.Information))
                {
                    logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                        StringDecoder.DecodeString(454671098),
                        slot.ThreadId, activeCount, threadCount, slotSize));
                }

                return existing;
            }

            // A new worker takes the index threadCount. workerEvents grows when threadCount
            // reaches its length.
            AutoResetEvent workerEvent = new AutoResetEvent(false);
            if (threadCount >= workerEvents.Length) Array.Resize(ref workerEvents, threadCount + 1);
            workerEvents[threadCount] = workerEvent;

            ComponentWorker worker = new ComponentWorker(workerEvent, control, slot.SlotIndex, threadCount, initialized);
            worker.AddEventHandler(new ComponentEventHandler(OnWorkerReturned));
            workers.Add(worker);
            threads.Add(new Thread(new ThreadStart(worker.RunWorkerLoop)));
            threads[threadCount].Start();

            slot.WorkerIndex = threadCount;
            // The post-increment stores the ThreadId of the thread just started and then advances
            // threadCount for the next worker.
            slot.ThreadId = threads[threadCount++].ManagedThreadId;
            worker.ThreadIdentity = slot.ThreadId;

            Interlocked.Increment(ref activeCount);

            if (logger != null && logger.IsEnabled(SourceLevels.Information))
            {
                logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                    StringDecryptor.Decrypt(454671084),
                    slot.ThreadId, activeCount, threadCount, slotSize));
            }

            return worker;
        }

        /// <summary>
        /// Called when a worker returns.  Releases its slot, or
        /// starts a replacement thread when the worker signals that
        /// recovery is needed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Worker arguments.</param>
        private static void OnWorkerReturned
            (object sender, ComponentEventArgs args)
        {

            try
            {
                int remaining;

                if (logger.IsEnabled(SourceLevels.Information))
                    logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                                    "Session Unmanaged Resource pool - thread id: {0} - received call from {1}",
                                    args.GetWidth(), args.GetComponent()));
    

                // A height of -2 signals that the worker is blocked and needs replacing. Otherwise
                // Left carries the slot index to release.
                if (args.GetHeight() != -2)
                {
                    switch (args.GetComponent())
                    {
                    case ComponentControl.ImageComponent:
                        componentSlots[args.GetLeft()].InUse = false;
                        break;

                    case ComponentControl.DrarivanImage:
                        imageSlots[args.GetLeft()].InUse = false;
                        break;

                    case ComponentControl.ImagXpress:
                        componentSlots[args.GetLeft()].InUse = false;
                        break;

                    case ComponentControl.PdfXpress:
                        pdfSlots[args.GetLeft()].InUse = false;
                        break;

                    default:
                        componentSlots[args.GetLeft()].InUse = false;
                        break;
                    }
                }
                else
                {
                    // recovery needed: replace the blocked thread

                    if (logger.IsEnabled(SourceLevels.Information))
                    {
                        logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                                        "Session Unmanaged Resource pool - Call Return Signal - {0} - " +
                                        "attempt secondary recovery to replace blocked thread",
                                        args.GetWidth()));
                    }

                    // During shutdown no replacement is started, so the thread lists being cleared
                    // are not refilled.
                    if (!shuttingDown)
                        lock (syncRoot)
                        {
                            if (!shuttingDown)
                                StartWorkerThread(args.GetTop(), args.GetComponent(), args.GetLeft());
                        }
                }

                if (logger.IsEnabled(SourceLevels.Information))
                {
                    // This value is only used for the log line and never changes activeCount.
                    remaining = activeCount > 0 ? activeCount - 1 : activeCount;

                    logger.TraceInformation(string.Format(CultureInfo.InvariantCulture,
                        "SessionUnmanagedResourcePool - primary operations (including background scavenging) secondary {0}" +
                        " - contexts sessions: {1}" +
                        " - product no: {2}",
                        args.GetWidth(), remaining, args.GetHeight()));
                }

                // Only a pool at or above slotSize has waiters on availableEvent. AutoResetEvent
                // releases a single waiter per Set.
                if (activeCount >= slotSize)
                {
                    Interlocked.Decrement(ref activeCount);
                    availableEvent.Set();
                }
                else
                {
                    // The guard keeps activeCount from going below zero when returns outnumber
                    // acquisitions.
                    if (activeCount > 0)
                        Interlocked.Decrement(ref activeCount);
                }

            } // end try

            catch (Exception ex)
            {
                logger.TraceCritical(0, string.Format(CultureInfo.InvariantCulture,
                                "SessionUnmanagedResourcePool.ThreadFunc() {0} - {1} err - {2}",
                                args.GetWidth(), args.GetComponent(), ex.Message));
            }


        }

        /// <summary>
        /// Searches the list of the given component type for the first
        /// slot not in use and marks it in use.  When none is free and the
        /// list is not full, a new slot is created.
        /// </summary>
        /// <param name="control">Component type.</param>
        /// <returns>
        /// Worker slot, or null when the list is full.
        /// </returns>
        private static WorkerSlot GetOrCreateSlot
            (ComponentControl control)

        {
            List<WorkerSlot> slots;
            int index;
            WorkerSlot created;

            // The list for a type is created lazily with slotSize capacity, so a list exists
            // before the first slot is taken.
            switch (control)
            {
            case ComponentControl.DrarivanImage:
                if (imageSlots == null)
                {
                    imageSlots = new List<WorkerSlot>(slotSize);
                }
                slots = imageSlots;
                break;


            case ComponentControl.PdfXpress:
                if (pdfSlots == null)
                {
                    pdfSlots = new List<WorkerSlot>(slotSize);
                }
                slots = pdfSlots;
                break;


            case ComponentControl.ImagXpress:
                if (componentSlots == null)
                {
                    componentSlots = new List<WorkerSlot>(slotSize);
                }
                slots = componentSlots;
                break;

            default:
                if (componentSlots == null)
                {
                    componentSlots = new List<WorkerSlot>(slotSize);
                }
                slots = componentSlots;
                break;
            }

            index = 0;

            // The first free slot is reused before any new one is made, keeping lists as short as
            // possible.
            for (; index < slots.Count; index++)
            {
                if (slots[index].InUse)
                    continue;
                else
                {
                    slots[index].InUse = true;
                    return slots[index];
                }

            }

            // Each component type is capped at slotSize slots, e.g. at most 8 PdfXpress slots.
            if (slots.Count >= slotSize) return null;


            created = new WorkerSlot();

            // ThreadId 0 below, not WorkerIndex, is what CreateWorker uses to tell a slot that has
            // no thread yet.
            created.WorkerIndex = 0;

            created.InUse = true;

            // A value not listed here can still reuse a free componentSlots entry above, but it
            // throws when a new slot would be needed.
            switch (control)
            {
            case ComponentControl.ImageComponent:
                created.Control = ComponentControl.ImageComponent;
                break;

            case ComponentControl.DrarivanImage:
                created.Control = ComponentControl.DrarivanImage;
                break;

            case ComponentControl.ImagXpress:
                created.Control = ComponentControl.ImagXpress;
                break;

            case ComponentControl.PdfXpress:
                created.Control = ComponentControl.PdfXpress;
                break;

            default:
                throw new System.Web.HttpException(500,
                            "SessionUnmanagedResourcePool.GetOrCreateSlot - !!! REPEATED FAILURES SPAWN ANOTHER HARD ERROR");
            }

            // Zero marks the slot as unbound, so CreateWorker starts a thread for it.
            created.ThreadId = 0;

            // index into the slot list

            created.SlotIndex = slots.Count;

            // add this to the list
            slots.Add(created);

            return created;
        }


        #endregion  // private members

        #region IDisposable Members

        /// <summary>
        /// Shuts down the worker threads and releases the pool.
        /// </summary>
        public void Dispose()
        {
            // Shutdown runs before the instance is cleared, so GetInstance cannot return a pool
            // that is being torn down.
            DisposeCore(true);
            instance = null;
            // The finalizer would only repeat the shutdown.
            System.GC.SuppressFinalize(this);
        }


        /// <summary>
        /// This function deletes all of the threads and the slot lists.
        /// </summary>
        /// <param name="disposing">Bool.</param>
        protected void DisposeCore(bool disposing)
        {
            // The disposing flag is ignored; the static worker state is stopped on both the
            // Dispose and finalizer paths.
            ShutdownWorkers();
        }


        /// <summary>
        /// This Function obtains the lock on the pool and sets the
        /// shutdown flag.  Then it stops all workers, wakes all waiting threads,
        /// waits for the threads to join and clears the lists.
        /// </summary>
        internal static void ShutdownWorkers()
        {

            // This takes the same lock as AcquireWorker, so no worker can be handed out while the
            // pool is torn down.
            lock (syncRoot)
            {
                shuttingDown = true;

                int index = 0;

                string s;

                if (workers != null)
                {
                    foreach (ComponentWorker worker in workers)
                    {
                        // The stop flags are set before the events are signalled, so each woken
                        // worker sees the request on waking.
                        worker.StopRequested = true;
                    }
                    
                    // wake up any threads waiting.

                    foreach (AutoResetEvent workerEvent in workerEvents)
                    {
                        // Entries already nulled or never filled are skipped.
                        if (workerEvent != null) workerEvent.Set();
                    }
                    
                    
                    for (index = 0; index < threadCount; index++)
                    {
                        try
                        {
                            // Each thread gets up to 10 seconds to finish, so shutdown can take
                            // threadCount × 10 s, e.g. 80 s for 8 threads.
                            if (threads != null && threads.Count > index && !threads[index].Join(10000))
                            {
                                threads[index].Abort();
                                Thread.Sleep(100);
                            }

                            workerEvents[index] = null;


                            // activeCount is reset so no count from the old threads carries over.
                            activeCount = 0;

                        }
                        catch (Exception ex)
                        {
                            if (logger != null)
                            {
                                s = string.Format(CultureInfo.InvariantCulture,
                                    "SessionUnmanagedResourcePool.Dispose - thread{0} Err: {1}",
                                    index, ex.Message);
                                logger.TraceError(0, s);

                            }
                        }
                    }


                    // The slot lists are cleared because their ThreadId values point at threads
                    // that no longer run.
                    if (threads != null) {threads.Clear(); threads = null;}
                    if (componentSlots != null) {componentSlots.Clear(); componentSlots = null;}
                    if (pdfSlots != null) {pdfSlots.Clear(); pdfSlots = null;}
                    if (imageSlots != null) {imageSlots.Clear(); imageSlots = null;}
                    if (workers != null) {workers.Clear(); workers = null;}
                    
                    // release array
                    workerEvents = null;

                    // release counter
                    threadCount = 0;

                }

                // The flag is cleared so a later GetInstance and AcquireWorker can rebuild the
                // pool from empty lists.
                shuttingDown = false;

            }
        }


        #endregion

    }//endclass

}//endnamespace
