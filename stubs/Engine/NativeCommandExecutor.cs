// Stand-in for the native reading/DRM engine, which cannot be had: this is not the engine itself.
// It reads the user's own EPUB/PDF files with managed code and keeps every native object as a
// managed object behind an IntPtr key.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// Managed stand-in for the native engine wrapper. Handles are keys into a table of managed
    /// objects; zero is never handed out, and releasing an unknown handle does nothing.
    /// </summary>
    internal partial class NativeCommandExecutor
    {
        #region Delegates
        public delegate void LoadStateCallback(int state);
        public delegate void ErrorCallback(IntPtr errorPtr, IntPtr document);
        public delegate void PasswordRequiredCallback(IntPtr document);
        public delegate void ErrorListChangeCallback(IntPtr document);

        public delegate void WorkflowsDone(uint workflows);
        public delegate void ReportWorkflowProgress(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string title, double progress);
        public delegate void ReportWorkflowError(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string errorCode);
        public delegate void RequestPassHash();
        public delegate void ReportFollowUpURL([MarshalAs(UnmanagedType.LPWStr)] string url);

        public delegate void LibraryLoaded(IntPtr library);
        public delegate void ContentRecordAdded(IntPtr contentRecord, IntPtr library);
        public delegate void ContentRecordChanged(IntPtr contentRecord, IntPtr library);
        public delegate void ContentRecordRemoved(IntPtr contentRecord, IntPtr library);
        public delegate void ThumbnailChanged(IntPtr contentRecord, IntPtr library);

        public delegate void SetTimeout(int milliseconds);
        public delegate void Cancel();

        public delegate IntPtr SurfaceCheckout(int minX, int minY, int maxX, int maxY);
        public delegate void SurfaceCheckin();
        public delegate void RequestRepaint(int xMin, int yMin, int xMax, int yMax);
        public delegate void ReportNavigation();
        #endregion

        /// <summary>
        /// The HRESULT Location.ToString expects when a buffer is too small.
        /// </summary>
        private const int c_insufficientBuffer = unchecked((int)0x8007007A);

        private static readonly NativeCommandExecutor s_instance = new NativeCommandExecutor();

        private readonly Dictionary<IntPtr, object> m_objects = new Dictionary<IntPtr, object>();
        private long m_lastHandle;

        public static NativeCommandExecutor Instance
        {
            get { return s_instance; }
        }

        private NativeCommandExecutor()
        {
        }

        #region Handle table
        private IntPtr AddObject(object value)
        {
            lock (m_objects)
            {
                IntPtr handle = new IntPtr(++m_lastHandle);
                m_objects[handle] = value;
                return handle;
            }
        }

        private T GetObject<T>(IntPtr handle) where T : class
        {
            lock (m_objects)
            {
                object value;
                if (!m_objects.TryGetValue(handle, out value) || !(value is T))
                {
                    throw new ArgumentException("Unknown " + typeof(T).Name + " handle.");
                }
                return (T)value;
            }
        }

        private void RemoveObject(IntPtr handle)
        {
            lock (m_objects)
            {
                m_objects.Remove(handle);
            }
        }

        /// <summary>
        /// Copies a value into a caller's buffer of the given capacity, cut to fit with room for a
        /// terminator.
        /// </summary>
        private static void FillBuffer(StringBuilder buffer, int capacity, string value)
        {
            buffer.Clear();
            value = value ?? string.Empty;
            buffer.Append(value.Length < capacity ? value : value.Substring(0, Math.Max(capacity - 1, 0)));
        }
        #endregion

        #region User agent (none: the stand-in has no network stack)
        public static int GetUserAgentSize()
        {
            return 0;
        }

        public static void GetUserAgent(StringBuilder userAgent, int capacity)
        {
            FillBuffer(userAgent, capacity, string.Empty);
        }

        public static void SetUserAgent(string userAgent, int length)
        {
        }
        #endregion

        #region Tasks and timers
        /// <summary>
        /// Runs the task and its callback later on the calling thread's dispatcher.
        /// </summary>
        public void ExecuteNativeTask(Func<object, object> task, object parameter, Action<object> callback)
        {
            TaskContext context = new TaskContext(task, parameter, callback);
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(context.ExecuteTask));
        }

        /// <summary>
        /// The stand-in never sets timers, so a firing timer has nothing to do.
        /// </summary>
        public void FireTimer()
        {
        }
        #endregion
    }
}
