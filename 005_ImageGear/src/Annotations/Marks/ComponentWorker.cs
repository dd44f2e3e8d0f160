using System;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Web;

using App.DocumentStorage;
using App.Layout;
using ImageGear.Web;

namespace Annotations.Marks
{
    /// <summary>
    /// This class represents a helper class for one 'slot' in the array of local nodes.
    /// </summary>
    internal sealed class ComponentWorker
    {
        /// <summary>
        /// Auto-reset event the pool sets to release this worker for one task; it also wakes the
        /// worker during a drain so it can see the stop flag.
        /// </summary>
        private AutoResetEvent m_event;
        /// <summary>
        /// Set by the worker in its finally block after every pass, so TryDrainWorkers can block
        /// until the pass is over.
        /// </summary>
        private AutoResetEvent m_eventWait;
        private bool m_bShutdown;
        private int m_count;
        /// <summary>
        /// Result codes: -2 means stopped, -1 means the task threw, and any other value comes from
        /// PerformTask.
        /// </summary>
        private int m_result;
        private ComponentControl m_ComponentControl;
        /// <summary>
        /// Set only when the ImageComponent path comes from configuration, and chooses which type
        /// check runs after loading.
        /// </summary>
        private ComponentControl ComponentControlType;
        private ComponentEventSource m_EventArgs;
        private int m_totalTasks;
        /// <summary>
        /// Holds the value given to ThreadIdentity and is shown as the node number in every log
        /// line.
        /// </summary>
        private int m_totalTasksTemp;
        private int m_index;
        private IImageComponent m_imageHandling;
        private string m_assemblyPath;
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="Event">The event</param>
        /// <param name="ComponentControl">The component control</param>
        /// <param name="Index">The index</param>
        /// <param name="TotalTasks">The total tasks</param>
        /// <param name="IsControlLicensed">The control licensing state</param>
        internal ComponentWorker(AutoResetEvent Event, ComponentControl ComponentControl, int Index, int TotalTasks, bool IsControlLicensed)
        {
            m_event = Event;
            m_ComponentControl = ComponentControl;

            m_totalTasks = TotalTasks;
            m_index = Index;
            m_EventArgs = new ComponentEventSource();
            this.m_eventWait = new AutoResetEvent(false);

            // Returns null for PdfXpress or when loading fails, so the setup below is guarded.
            m_imageHandling = CreateImageHandler(ComponentControl);

            if (m_imageHandling != null)
            {
                // ThreadRef takes the total task count, while ThreadIdentity gets this slot's own
                // identity later.
                m_imageHandling.ImageDataRequest.ThreadRef = TotalTasks;
                m_imageHandling.IsControlLicensed = IsControlLicensed;
            }
        }

        internal PegasusComponentData DataRequest
        {
            get
            {
                return m_imageHandling.ImageDataRequest;
            }
            set
            {
                m_imageHandling.ImageDataRequest = value;
            }
        }
        internal bool StopRequested
        {
            set
            {
                m_bShutdown = value;
            }
        }
        internal int ThreadIdentity
        {
            set
            {
                // Kept locally as well so log messages and notifications can carry the identity.
                m_totalTasksTemp = value;
                m_imageHandling.ImageDataRequest.ThreadIdentity = value;
            }
        }
        internal int ActiveCount
        {
            get
            {
                return m_count;
            }
        }
        internal int QueueIndex
        {
            get
            {
                return m_index;
            }
        }
        internal ComponentControl Control
        {
            get
            {
                return m_ComponentControl;
            }
        }

        /// <summary>
        /// Hands the request data to this node's image component. The node renders it on its
        /// next pass, which TryDrainWorkers starts and waits for.
        /// </summary>
        /// <param name="imageData">The request to render</param>
        internal void CreateImage(ImageComponentData imageData)
        {
            imageData.ThreadRef = m_totalTasks;
            DataRequest = imageData;
        }
        /// <summary>
        /// This method attaches a handler that gets notified each time this node has finished a task or has shut down.
        /// </summary>
        /// <param name="handler">The handler to attach</param>
        internal void AddEventHandler(ComponentEventHandler handler)
        {
            m_EventArgs.Subscribe(handler);
        }
        /// <summary>
        /// This method notifies the attached handlers of the state of this node.
        /// </summary>
        internal void RaiseStateChanged(ComponentControl componentControl, int index, int tasks, int identity, int result)
        {
            m_EventArgs.Publish(componentControl, index, tasks, identity, result);
        }
        /// <summary>
        /// This method is where the main tasking is performed.  Each thread waits for a WaitOne instruction, then performs its task.
        /// </summary>
        internal void RunWorkerLoop()
        {
            // Each pass runs wait, task, signal and notify, so subscribers hear about every pass,
            // including the one that ends in shutdown.
            string MessageString;
            int TraceID;
            string ExceptionMessage;
            string Message;
            string MessageString1;
            string MessageString2;
            string MessageString3;
            while (!m_bShutdown)
            {
                try
                {
                    if (WorkerPool.GetLogger() != null)
                    {
                        if (WorkerPool.GetLogger().IsEnabled(SourceLevels.Verbose))
                        {
                            MessageString = string.Format(CultureInfo.InvariantCulture, "Node[{0}] LocalNodeArray::ThreadProc WaitingToWork...", m_totalTasksTemp.ToString());
                            WorkerPool.GetLogger().TraceVerbose(MessageString);
                        }
                    }

                    // Wait for main thread to set event
                    m_event.WaitOne();
                    // Marks this slot busy, and TryDrainWorkers polls this count. A shutdown
                    // resets it to 0 below, and a drain decrements it after the pass.
                    System.Threading.Interlocked.Increment(ref m_count);
                    if (WorkerPool.GetLogger() != null && WorkerPool.GetLogger().IsEnabled(SourceLevels.Verbose))
                    {
                        MessageString1 = string.Format(CultureInfo.InvariantCulture, "Node[{0}] LocalNodeArray::ThreadProc FinishedWaiting->WorkingOn {1} comp#{2} m_imageType={3}", m_totalTasksTemp.ToString(), m_count, m_ComponentControl, m_index);
                        WorkerPool.GetLogger().TraceVerbose(MessageString1);
                    }

                    // The flag is checked again after waking, because a drain sets the event only
                    // to let the thread see the stop request.
                    if (m_bShutdown)
                    {
                        // If bShutdown is set, we've been shut down while chewing on data.
                        m_result = -2;
                        m_count = 0;
                        // The finally block still runs before the loop exits, so the waiter is
                        // released and subscribers receive -2. Since the result is already -2, the
                        // check after the loop sends nothing more.
                        break;
                    }

                    // The thread has been allocated a task.
                    m_result = 0;
                    // Set to 0 first, so if PerformTask throws, the catch block overwrites it with
                    // -1 and no stale value from an earlier pass remains.
                    m_result = m_imageHandling.PerformTask();
                }
                catch (Exception ex)
                {
                    // An exception occurred, we should shutdown this thread and let the manager handle this.
                    m_bShutdown = true;
                    m_result = -1;
                    if (WorkerPool.GetLogger() != null)
                    {
                        TraceID = 1000;
                        ExceptionMessage = string.Format(CultureInfo.InvariantCulture, "Node[{0}] ex:{1}", m_totalTasksTemp.ToString(), ex.Message);
                        WorkerPool.GetLogger().TraceError(TraceID, ExceptionMessage);
                    }
                }
                finally
                {
                    // Set Event
                    m_eventWait.Set();

                    if (WorkerPool.GetLogger() != null)
                    {
                        if (WorkerPool.GetLogger().IsEnabled(SourceLevels.Verbose))
                        {
                            Message = string.Format(CultureInfo.InvariantCulture, "Node[{0}] LocalNodeArray::ThreadProc SUCCESS with {1}, m_result={2}", m_totalTasksTemp.ToString(), m_ComponentControl, m_result);
                            WorkerPool.GetLogger().TraceVerbose(Message);
                        }
                    }

                    // Call event call back
                    RaiseStateChanged(m_ComponentControl, m_index, m_totalTasks, m_totalTasksTemp, m_result);
                }
            }

            if (WorkerPool.GetLogger() != null)
            {
                if (WorkerPool.GetLogger().IsEnabled(SourceLevels.Verbose))
                {
                    MessageString2 = string.Format(CultureInfo.InvariantCulture, "Node[{0}] Shutting down...{1}", m_totalTasksTemp.ToString(), m_result);
                    WorkerPool.GetLogger().TraceVerbose(MessageString2);
                }
            }

            // Runs once, after the loop has ended, whatever the cause of the stop.
            if (m_imageHandling != null)
                m_imageHandling.Shutdown();

            // Skipped when the in-loop shutdown path has already reported -2, so each stop is
            // announced with -2 only once.
            if (m_result != -2 && m_bShutdown)
            {
                m_result = -2; // We're going to notify all of the shutdown because they have numbers past the total.

                if (WorkerPool.GetLogger() != null)
                {
                    if (WorkerPool.GetLogger().IsEnabled(SourceLevels.Verbose))
                    {
                        MessageString3 = string.Format(CultureInfo.InvariantCulture, "Node[{0}] Notifying Fire_onThreadComplete...{1}", m_totalTasksTemp.ToString(), m_result);
                        WorkerPool.GetLogger().TraceVerbose(MessageString3);
                    }
                }

                RaiseStateChanged(m_ComponentControl, m_index, m_totalTasks, m_totalTasksTemp, m_result);
            }
        }
        /// <summary>
        /// This method closes the node from the main thread.  It waits while the node is busy, then signals it and waits for it to finish.
        /// </summary>
        /// <returns>True if the node was signalled and has finished, false if it has been shut down</returns>
        internal bool TryDrainWorkers()
        {
            // Polls every 100 ms while the slot is busy and has no timeout, so it waits as long as
            // the current task runs.
            while (m_count > 0)
            {
                if (m_bShutdown)
                    return false;

                if (WorkerPool.GetLogger() != null)
                {
                    if (WorkerPool.GetLogger().IsEnabled(SourceLevels.Verbose))
                    {
                        string MessageString = string.Format(CultureInfo.InvariantCulture, "Skipping Close Node {0}.", m_totalTasksTemp.ToString());
                        WorkerPool.GetLogger().TraceVerbose(MessageString);
                    }
                }

                Thread.Sleep(100);
            }

            if (m_bShutdown)
                return false;

            // Called from main thread
            if (WorkerPool.GetLogger() != null)
            {
                if (WorkerPool.GetLogger().IsEnabled(SourceLevels.Verbose))
                {
                    string str = string.Format(CultureInfo.InvariantCulture, "Closing/Setting node {0}.", m_totalTasksTemp.ToString());
                    WorkerPool.GetLogger().TraceVerbose(str);
                }
            }

            // Wakes the worker for one more pass, and that pass ends by setting m_eventWait.
            m_event.Set();  // Need to allow each thread to exit nicely
            // Blocks until the worker's finally block has run.
            m_eventWait.WaitOne();  // Wait for each thread to signal it's finished.

            // Balances the increment the worker made when it woke for this pass.
            Interlocked.Decrement(ref m_count);

            if (WorkerPool.GetLogger() != null)
            {
                if (WorkerPool.GetLogger().IsEnabled(SourceLevels.Verbose))
                {
                    string str = string.Format(CultureInfo.InvariantCulture, "Closed Node {0}. m_count:{1}", m_totalTasksTemp.ToString(), m_count);
                    WorkerPool.GetLogger().TraceVerbose(str);
                }
            }

            return true;
        }
        /// <summary>
        /// This method creates an IImageComponent to use for processing.  This allows the users to specify a image component dll
        /// in either the app.config file or in the web.config file.
        /// </summary>
        /// <param name="ComponentControl"></param>
        /// <returns>The created interface</returns>
        private IImageComponent CreateImageHandler(ComponentControl ComponentControl)
        {
            IImageComponent imgHandler = null;

            // Detect the assembly to use from the configured Dll path
            Assembly assembly = null;
            try
            {
                switch (ComponentControl)
                {
                    case global::ImageGear.Web.ComponentControl.ImageComponent:
                        // Try and load the dll from the path given, either from the config, or the app.exe path
                        if (m_assemblyPath == null)
                        {
                            // ExtendableComponentPathReference takes priority, and
                            // DrarivanImagePathReference is used only when the first key is
                            // missing or empty.
                            string appSetting = System.Configuration.ConfigurationManager.AppSettings["ExtendableComponentPathReference"];
                            if (!string.IsNullOrEmpty(appSetting))
                            {
                                if (appSetting[0] == '~') // If there's a virtual path, then it's going to be a web site or app
                                    m_assemblyPath = System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, appSetting.TrimStart('~', '/'));
                                else
                                    m_assemblyPath = appSetting; // We're hoping it's an absolute path
                                ComponentControlType = global::ImageGear.Web.ComponentControl.ImagXpress;
                            }
                            else
                            {
                                appSetting = System.Configuration.ConfigurationManager.AppSettings["DrarivanImagePathReference"];
                                if (!string.IsNullOrEmpty(appSetting))
                                {
                                    if (appSetting[0] == '~') // If there's a virtual path, then it's going to be a web site or app
                                        m_assemblyPath = System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, appSetting.TrimStart('~', '/'));
                                    else
                                        m_assemblyPath = appSetting; // We're hoping it's an absolute path
                                    ComponentControlType = global::ImageGear.Web.ComponentControl.DrarivanImage;
                                }
                            }
                        }

                        // If neither key is set, the path stays null, LoadFrom throws, and the
                        // catch block returns null.
                        assembly = Assembly.LoadFrom(m_assemblyPath);
                        // Check to see if it's an extendable assembly or not (i.e. ImagXpress)
                        if (ComponentControlType == global::ImageGear.Web.ComponentControl.DrarivanImage)
                            assembly.GetType(Res.s_3DIEImageAssembly, false, false); // drarivan_image.dll
                        else
                            assembly.GetType(Res.s_3ExtendableImagingComponentClass, false, false); // the ImagXpress extendable dll
                        break;
                    case global::ImageGear.Web.ComponentControl.ImagXpress:
                        // Try and load the dll from the path given, either from the config, or the app.exe path
                        if (m_assemblyPath == null)
                        {
                            string appSetting = System.Configuration.ConfigurationManager.AppSettings["ExtendableComponentPathReference"];
                            // If the key is empty or missing, the path is assigned as is (null or
                            // empty), and loading then fails inside the try block.
                            if (!string.IsNullOrEmpty(appSetting) && appSetting[0] == '~') // If there's a virtual path, then it's going to be a web site or app
                                m_assemblyPath = System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, appSetting.TrimStart('~', '/'));
                            else
                                m_assemblyPath = appSetting; // We're hoping it's an absolute path
                        }

                        assembly = Assembly.LoadFrom(m_assemblyPath);
                        assembly.GetType(Res.s_4ImageXViewClass, false, false);
                        break;
                    case global::ImageGear.Web.ComponentControl.PdfXpress:
                        return null;
                    case global::ImageGear.Web.ComponentControl.DrarivanImage:
                        // Try and load the dll from the path given, either from the config, or the app.exe path
                        if (m_assemblyPath == null)
                        {
                            string appSetting = System.Configuration.ConfigurationManager.AppSettings["DrarivanImagePathReference"];
                            if (!string.IsNullOrEmpty(appSetting) && appSetting[0] == '~') // If there's a virtual path, then it's going to be a web site or app
                                m_assemblyPath = System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, appSetting.TrimStart('~', '/'));
                            else
                                m_assemblyPath = appSetting; // We're hoping it's an absolute path
                        }

                        assembly = Assembly.LoadFrom(m_assemblyPath);
                        assembly.GetType(Res.s_3DIEImageAssembly, false, false);
                        break;
                }

                // In the ImageComponent, ImagXpress and DrarivanImage cases the assembly has been
                // loaded by this point, and any loading failure has already jumped to the catch
                // block.
                ComponentFactory.ComponentAssemblyLoader loader = new ComponentFactory.ComponentAssemblyLoader(assembly);
                if (loader.Load())
                {
                    // Instance is read only after Initialize, and only when Load succeeds.
                    // Otherwise the method returns null.
                    loader.Initialize();
                    imgHandler = loader.Instance;
                }

                return imgHandler;
            }
            catch (Exception ex)
            {
                Logger logger = Logger.GetInstance();
                if (logger != null)
                {
                    logger.TraceError(-1, ex.Message);
                }
                else
                {
                    // Used when no logger exists, so the error is still reported.
                    Console.WriteLine("Error: {0}", ex.Message);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// This object holds all of the thread events.  It gets used by the main thread to get notification of the
    /// tasks that have been allocated and for when each node has been completed.
    /// </summary>
    internal sealed class ComponentEventSource
    {
        private ComponentEventHandler m_threadComplete;

        public ComponentEventSource()
        {
        }

        /// <summary>
        /// Adds a handler without a lock: Combine builds a new delegate, and CompareExchange
        /// installs it only if the field has not changed, retrying otherwise. Two threads
        /// subscribing at once therefore cannot lose either handler.
        /// </summary>
        internal void Subscribe(ComponentEventHandler threadEvent)
        {
            ComponentEventHandler threadDelegate1 = m_threadComplete;
            ComponentEventHandler threadDelegate2;
            ComponentEventHandler threadDelegate3;
            do
            {
                threadDelegate2 = threadDelegate1;
                threadDelegate3 = (ComponentEventHandler)Delegate.Combine(threadDelegate2, threadEvent);
                // CompareExchange returns the value that was in the field. If it differs from the
                // one that was combined, another thread changed the field first, and the loop
                // repeats.
                threadDelegate1 = Interlocked.CompareExchange<ComponentEventHandler>(ref m_threadComplete, threadDelegate3, threadDelegate2);
            }
            while (threadDelegate1 != threadDelegate2);
        }
        internal void Publish(ComponentControl componentControl, int index, int tasks, int identity, int result)
        {
            ComponentEventArgs e = new ComponentEventArgs(componentControl, index, tasks, identity, result);
            Dispatch(e);
        }
        /// <summary>
        /// Handlers run on the calling worker thread, and the event itself is the sender.
        /// </summary>
        internal void Dispatch(ComponentEventArgs e)
        {
            if (m_threadComplete != null)
            {
                m_threadComplete(this, e);
            }
        }
    }
}
