/*
 * Provides four static facades over worker-thread queues built on AsyncThreadBase. Each class
 * holds one static queue, created during type initialization when the class is first used. Its
 * static methods pass the caller's delegate, optional parameter, title and ProcessTracker to that
 * queue's AddAsynchronousRequest overloads and return the resulting AsynchronousRequest. The same
 * static object also answers wait, pending-count and thread-pool status queries. AsyncThreadQueue,
 * CacheBuilderThreadQueue and CacheUpdateThreadQueue each forward to their own AsyncThreadQueue
 * instance with separate threads. SingletonAsyncThread forwards to an instance of itself built
 * with a thread count of 1.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Count={RequestQueue.Count}")]
    public sealed class AsyncThreadQueue : AsyncThreadBase
    {
        /// <summary>
        /// Created once, when the class is first touched; every static method below goes through
        /// this one instance, so the configured size is read only at that point.
        /// </summary>
        private static AsyncThreadQueue m_AsyncThreadQueue = GetAsyncThreadQueue();
        public static AsyncThreadQueue GetAsyncThreadQueue()
        {
            // The thread count comes from the ThreadPoolSize setting through
            // Utils.GetConfigurationInteger, with 20 passed as the second argument.
            return new AsyncThreadQueue(Utils.GetConfigurationInteger("ThreadPoolSize", 20));
        }

        /// <summary>
        /// Public so that the other facades can build their own AsyncThreadQueue with a different
        /// thread count.
        /// </summary>
        public AsyncThreadQueue(int numThread)
            : base(numThread)
        {
        }

        /// <summary>
        /// Returns the same value as GetPendingRequest; both read the shared queue's
        /// PendingRequest.
        /// </summary>
        public static int JobCount
        {
            get { return m_AsyncThreadQueue.PendingRequest; }
        }

        public static AsynchronousRequest StartAsynchronousMethod(AsynchronousMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(AsynMethod);
        }

        /// <summary>
        /// Parameterized overload: Paramete is handed to the queue together with the delegate.
        /// </summary>
        public static AsynchronousRequest StartAsynchronousMethod(object Paramete, AsynchronousParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Paramete, AsynMethod);
        }

        /// <summary>
        /// Title and Tracker are passed through to the queue unchanged.
        /// </summary>
        public static AsynchronousRequest StartAsynchronousMethod(string Title, ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Title, Tracker, AsynMethod);
        }

        /// <summary>
        /// Same as the overload above, but for delegates of type
        /// BackgroundProcessMethodWithThreadInfo.
        /// </summary>
        public static AsynchronousRequest StartAsynchronousMethod(string Title, ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Title, Tracker, AsynMethod);
        }
        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, AsynMethod);
        }
        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, Paramete, AsynMethod);
        }

        /// <summary>
        /// Forwards a null tracker; this is the only overload that supplies an argument itself.
        /// </summary>
        public static AsynchronousRequest StartAsynchronousMethod(object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(null, Paramete, AsynMethod);
        }


        /// <summary>
        /// Blocks the caller until the shared queue's WaitForCompleted returns.
        /// </summary>
        public static void WaitForAsynchronousCompleted()
        {
            m_AsyncThreadQueue.WaitForCompleted();
        }

        public static string GetThreadPoolInfo()
        {
            return m_AsyncThreadQueue.ThreadPoolInfo;
        }

        /// <summary>
        /// Returns "" when GetThreadPool finds no worker for ThreadPoolId; otherwise returns that
        /// worker's own detail text.
        /// </summary>
        public static string GetThreadPoolInfoDetailView(string ThreadPoolId)
        {
            WorkThreadInfo objThread = m_AsyncThreadQueue.GetThreadPool(ThreadPoolId);
            if (objThread == null)
                return "";

            return objThread.GetThreadPoolInfoDetailView();
        }

        public static int GetPendingRequest()
        {
            return m_AsyncThreadQueue.PendingRequest;
        }
    }
    [System.Diagnostics.DebuggerDisplay("Count={RequestQueue.Count}")]
    public sealed class CacheBuilderThreadQueue : AsyncThreadBase
    {
        /// <summary>
        /// Declared as AsyncThreadQueue, so this class's static methods run on a separate
        /// AsyncThreadQueue and not on an instance of CacheBuilderThreadQueue.
        /// </summary>
        private static AsyncThreadQueue m_AsyncThreadQueue = GetAsyncThreadQueue();
        public static AsyncThreadQueue GetAsyncThreadQueue()
        {
            // Fixed at 15 threads, independent of the ThreadPoolSize setting.
            return new AsyncThreadQueue(15);
        }

        /// <summary>
        /// The static members of this class do not call this constructor; they go through
        /// m_AsyncThreadQueue.
        /// </summary>
        public CacheBuilderThreadQueue(int numThread)
            : base(numThread)
        {
        }

        /// <summary>
        /// Counts only work queued through this facade's own queue, not work queued in
        /// AsyncThreadQueue's static queue.
        /// </summary>
        public static int JobCount
        {
            get { return m_AsyncThreadQueue.PendingRequest; }
        }

        public static AsynchronousRequest StartAsynchronousMethod(AsynchronousMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(object Paramete, AsynchronousParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Paramete, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(string Title, ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Title, Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(string Title, ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Title, Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, AsynMethod);
        }
        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, Paramete, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {
            // As in AsyncThreadQueue, the tracker is passed as null.
            return m_AsyncThreadQueue.AddAsynchronousRequest(null, Paramete, AsynMethod);
        }


        /// <summary>
        /// Waits only for this facade's queue; work queued through the other facades may still be
        /// running.
        /// </summary>
        public static void WaitForAsynchronousCompleted()
        {
            m_AsyncThreadQueue.WaitForCompleted();
        }

        public static string GetThreadPoolInfo()
        {
            return m_AsyncThreadQueue.ThreadPoolInfo;
        }

        public static string GetThreadPoolInfoDetailView(string ThreadPoolId)
        {
            WorkThreadInfo objThread = m_AsyncThreadQueue.GetThreadPool(ThreadPoolId);
            if (objThread == null)
                return "";

            return objThread.GetThreadPoolInfoDetailView();
        }

        public static int GetPendingRequest()
        {
            return m_AsyncThreadQueue.PendingRequest;
        }
    }
    [System.Diagnostics.DebuggerDisplay("Count={RequestQueue.Count}")]
    public sealed class CacheUpdateThreadQueue : AsyncThreadBase
    {
        /// <summary>
        /// A third, independent AsyncThreadQueue with its own threads; jobs from this facade do not
        /// share workers with AsyncThreadQueue's static queue, even though both read
        /// ThreadPoolSize.
        /// </summary>
        private static AsyncThreadQueue m_AsyncThreadQueue = GetAsyncThreadQueue();
        public static AsyncThreadQueue GetAsyncThreadQueue()
        {
            return new AsyncThreadQueue(Utils.GetConfigurationInteger("ThreadPoolSize", 20));
        }

        /// <summary>
        /// As in CacheBuilderThreadQueue, the static members here do not use this constructor.
        /// </summary>
        public CacheUpdateThreadQueue(int numThread)
            : base(numThread)
        {
        }

        public static int JobCount
        {
            get { return m_AsyncThreadQueue.PendingRequest; }
        }

        public static AsynchronousRequest StartAsynchronousMethod(AsynchronousMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(object Paramete, AsynchronousParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Paramete, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(string Title, ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Title, Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(string Title, ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Title, Tracker, AsynMethod);
        }
        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, AsynMethod);
        }
        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, Paramete, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(null, Paramete, AsynMethod);
        }


        public static void WaitForAsynchronousCompleted()
        {
            m_AsyncThreadQueue.WaitForCompleted();
        }

        public static string GetThreadPoolInfo()
        {
            return m_AsyncThreadQueue.ThreadPoolInfo;
        }

        public static string GetThreadPoolInfoDetailView(string ThreadPoolId)
        {
            // The lookup by ThreadPoolId is limited to this facade's workers.
            WorkThreadInfo objThread = m_AsyncThreadQueue.GetThreadPool(ThreadPoolId);
            if (objThread == null)
                return "";

            return objThread.GetThreadPoolInfoDetailView();
        }

        public static int GetPendingRequest()
        {
            return m_AsyncThreadQueue.PendingRequest;
        }
    }

    [System.Diagnostics.DebuggerDisplay("Count={RequestQueue.Count}")]
    public sealed class SingletonAsyncThread : AsyncThreadBase
    {
        /// <summary>
        /// Unlike the other three facades, this one holds an instance of its own class.
        /// </summary>
        private static SingletonAsyncThread m_AsyncThreadQueue = GetAsyncThreadQueue();
        public static SingletonAsyncThread GetAsyncThreadQueue()
        {
            return new SingletonAsyncThread();
        }

        /// <summary>
        /// Passes 1 as the thread count to AsyncThreadBase.
        /// </summary>
        public SingletonAsyncThread()
            : base(1)
        {
        }

        /// <summary>
        /// This facade has no JobCount property; GetPendingRequest reports the same figure.
        /// </summary>
        public static AsynchronousRequest StartAsynchronousMethod(AsynchronousMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(object Paramete, AsynchronousParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Paramete, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(string Title, ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Title, Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(string Title, ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Title, Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, AsynMethod);
        }
        public static AsynchronousRequest StartAsynchronousMethod(ProcessTracker Tracker, object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(Tracker, Paramete, AsynMethod);
        }

        public static AsynchronousRequest StartAsynchronousMethod(object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {
            return m_AsyncThreadQueue.AddAsynchronousRequest(null, Paramete, AsynMethod);
        }


        /// <summary>
        /// Returns once this facade's single-thread queue reports completion.
        /// </summary>
        public static void WaitForAsynchronousCompleted()
        {
            m_AsyncThreadQueue.WaitForCompleted();
        }

        public static string GetThreadPoolInfo()
        {
            return m_AsyncThreadQueue.ThreadPoolInfo;
        }

        public static string GetThreadPoolInfoDetailView(string ThreadPoolId)
        {
            WorkThreadInfo objThread = m_AsyncThreadQueue.GetThreadPool(ThreadPoolId);
            if (objThread == null)
                return "";

            return objThread.GetThreadPoolInfoDetailView();
        }

        public static int GetPendingRequest()
        {
            return m_AsyncThreadQueue.PendingRequest;
        }
    }



}
