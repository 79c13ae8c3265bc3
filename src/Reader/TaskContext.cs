/*
 * Holds a task function, its argument and a callback, and runs them together when ExecuteTask is
 * called.
 */
using System;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Execution context for an asynchronous task with callback
    /// </summary>
    class TaskContext
    {
        private readonly Func<object, object> m_taskFunction;
        private readonly object m_taskParameter;
        private readonly Action<object> m_callbackFunction;

        public TaskContext(Func<object, object> taskFunction, object taskParameter, Action<object> callbackFunction)
        {
            m_taskFunction = taskFunction;
            m_taskParameter = taskParameter;
            m_callbackFunction = callbackFunction;
        }

        public void ExecuteTask()
        {
            // Runs on the calling thread. If the task throws, the exception propagates and the
            // callback is not called.
            var result = m_taskFunction(m_taskParameter);

            m_callbackFunction(result);
        }
    }
}
