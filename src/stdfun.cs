/*
 * Declares callback signatures for the page layer and, in the BuilderLock namespace, IDisposable
 * helpers meant for using blocks. One helper times its block with a Stopwatch and logs the elapsed
 * milliseconds on Dispose. The others enter a caller-supplied ReaderWriterLockSlim in the
 * constructor and leave it in Dispose. Since ReaderWriterLockSlim tracks ownership per thread,
 * each helper must be disposed on the thread that created it.
 */
using System;
using System.Text;
using System.Web;
using System.Data.OleDb;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
namespace MelraBex
{
    public delegate void GenericCallBack();
    public delegate bool GenericTarget(string Target);
    public delegate bool GenericVerify();
    public delegate int GenericBuilder();
    public delegate bool GenericTriple(string Target, string TargetKey, int TargetId);
    public delegate bool GenericKeyValue(string Key, string Value);
    public delegate void GenericBuilderCallBack(StringBuilder Builder);

    public delegate string RenderingCallbak(PageAttribute docPageID, FormDataRow row, TemplateItem elem);
    public delegate string NameBuilder<T>(T obj);

    public delegate bool ListItemCallBack<T>(T item);
    public delegate bool FormDataColumnLoopCallbak(int Index, FormDataColumn objCache);
    public delegate bool SQLColumnLoopCallbak(int Index, SQLColumn objCache);
    public delegate bool OpenQueryCallbakDelegate(BzObject objRow);
    public delegate DataPair GetDataPairCallBack<T>(T item);
    public delegate bool RowNavigator(int index);
    public delegate void BuilderCallBack(string Section);

    public delegate void AsynchronousMethod();
    public delegate void AsynchronousParameterizedMethod(object Parameter);
    public delegate void BackgroundProcessMethod(ProcessTracker Tracker);
    public delegate void BackgroundProcessParameterizedMethod(ProcessTracker Tracker, object Parameter);
    public delegate void BackgroundProcessMethodWithThreadInfo(WorkThreadInfo objThread);
    public delegate void BackgroundProcessParameterizedMethodWithThreadInfo(WorkThreadInfo objThread, object Parameter);

    namespace BuilderLock
    {
        //沿用BuilderLock来调计算产品的耗时
        public class CacheThreadStopW:IDisposable
        {
            /// <summary>
            /// Started in the constructor and stopped in Dispose, so the logged time covers exactly
            /// the lifetime of the using block.
            /// </summary>
            private System.Diagnostics.Stopwatch m_stopW = null;
            private string m_owner = "";

            public CacheThreadStopW(string owner)
            {
                m_stopW = new System.Diagnostics.Stopwatch();
                m_stopW.Start();
                m_owner = owner;
            }
            public void Dispose()
            {
                if (m_stopW != null)
                {
                    m_stopW.Stop();
                    // Logs the owner, the current context's ContextID and the elapsed milliseconds
                    // to the runtime report.
                    RuntimeInfoWriter.RuntimeReport("Sthread execution time ,owner:{0};{1};Time:{2}ms", m_owner, System.Threading.Thread.CurrentContext.ContextID, m_stopW.ElapsedMilliseconds);
                }
            }
        }
        /// <summary>
        /// The constructor blocks while a writer holds the lock. Disposing on a different thread
        /// makes ExitReadLock throw SynchronizationLockException.
        /// </summary>
        public class DataCacheReadLocker : IDisposable
        {
            private System.Threading.ReaderWriterLockSlim m_writelocker;

            public DataCacheReadLocker(System.Threading.ReaderWriterLockSlim rwlock)
            {
                m_writelocker = rwlock;
                m_writelocker.EnterReadLock();
            }

            public void Dispose()
            {
                m_writelocker.ExitReadLock();
            }

        }
        /// <summary>
        /// The constructor blocks until no reader or writer holds the lock. On a lock created
        /// without recursion support, constructing one while the same thread already holds the lock
        /// throws LockRecursionException.
        /// </summary>
        public class DataCacheWriteLocker : IDisposable
        {
            private System.Threading.ReaderWriterLockSlim m_writelocker;

            public DataCacheWriteLocker(System.Threading.ReaderWriterLockSlim rwlock)
            {
                m_writelocker = rwlock;
                m_writelocker.EnterWriteLock();
            }

            public void Dispose()
            {
                m_writelocker.ExitWriteLock();
            }

        }


        /// <summary>
        /// The constructor enters only the write lock on wrlock, but Dispose exits that write lock
        /// and then a read lock on rdlock. The calling thread must therefore already hold a read
        /// lock on rdlock when disposing, or ExitReadLock throws SynchronizationLockException.
        /// </summary>
        public class DataCacheLocker : IDisposable
        {
            private System.Threading.ReaderWriterLockSlim m_writelocker;
            private System.Threading.ReaderWriterLockSlim m_readlocker;
            public DataCacheLocker(System.Threading.ReaderWriterLockSlim wrlock,System.Threading.ReaderWriterLockSlim rdlock)
            {
                m_writelocker = wrlock;
                m_readlocker = rdlock;
                m_writelocker.EnterWriteLock();
            }
            public void Dispose()
            {
                m_writelocker.ExitWriteLock();
                m_readlocker.ExitReadLock();
            }
        }
    }


}
