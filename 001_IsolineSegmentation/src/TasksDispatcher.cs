/*
 * Runs tasks numbered 0 to tasksCount-1 on a background worker thread, in batches of
 * ProcessorCount. For each batch, the worker first calls globalTask for every index in turn, then
 * starts one thread per index to run individualTask, and waits for all of them before moving on.
 * Stop clears the volatile flag that the loops check, waits briefly, and otherwise aborts the
 * batch threads and then the worker. Because the batch-thread array is static, every dispatcher
 * instance shares it.
 */
using System;
using System.Linq;
using System.Threading;

namespace IsolineSegmentation
{
    internal class TasksDispatcher
    {
        public delegate void ProcessingTask(object param);

        /// <summary>
        /// Milliseconds Stop waits for the worker to end on its own before it starts aborting
        /// threads.
        /// </summary>
        private const int MaxThreadJoinTime = 250;

        private static readonly int ProcessorCount;
        /// <summary>
        /// Has one slot per logical processor and is reused by each batch, so between batches it
        /// still holds the previous batch's threads.
        /// </summary>
        private static readonly Thread[] Threads;

        private ProcessingTask globalTask;
        private ProcessingTask individualTask;

        /// <summary>
        /// A value of zero or less skips the loop, and the worker just clears the flag.
        /// </summary>
        private int tasksCount;

        /// <summary>
        /// Marked volatile so the worker and batch loops see Stop's write without a cached read.
        /// </summary>
        private volatile bool dispatcherIsActive = false;
     
        private Thread workerThread;

        static TasksDispatcher()
        {
            ProcessorCount = Environment.ProcessorCount;
            Threads = new Thread[ProcessorCount];
        }

        public TasksDispatcher(ProcessingTask globalTask, ProcessingTask individualTask, int tasksCount)
        {            
            this.globalTask = globalTask;
            this.individualTask = individualTask;
            this.tasksCount = tasksCount;
        }

        public void Start()
        {
            workerThread = new Thread(WorkerThreadLoopMethod);
            // The flag is set before the worker runs, so a Stop that comes at once still ends it.
            dispatcherIsActive = true;
            workerThread.Start();
        }

        public void Stop()
        {
            // If Start was never called, or the worker has already finished and cleared the flag,
            // Stop does nothing.
            if (dispatcherIsActive)
            {
                dispatcherIsActive = false;
                // Joining a thread that was never started throws ThreadStateException, hence the
                // state check.
                if (workerThread != null && workerThread.ThreadState != ThreadState.Unstarted)
                {
                    // Join returns false on timeout. The batch threads are then aborted and joined
                    // before the worker, so the worker is no longer blocked in its own Join loop.
                    if (!workerThread.Join(MaxThreadJoinTime))
                    {
                        foreach (Thread thread in Threads)
                        {
                            if (thread != null && thread.ThreadState != ThreadState.Unstarted)
                            {
                                thread.Abort();
                                thread.Join();
                            }
                        }
                        workerThread.Abort();
                        workerThread.Join();
                    }
                }
            }
        }

        private void IndividualTaskAbortSafe(object param)
        {
            try
            {
                individualTask(param);
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the automatic rethrow at the end of the catch, so an aborted
                // task thread ends quietly. Other exceptions are not caught.
                Thread.ResetAbort();
            }            
        }

        private void WorkerThreadLoopMethod()
        {
            try
            {
                int index = 0;
                // With ProcessorCount 4 and tasksCount 10, batches start at 0, 4 and 8, and the
                // last batch runs only indices 8 and 9 because of the (index + i) < tasksCount
                // bound.
                while (index < tasksCount && dispatcherIsActive)
                {
                    // Выполняем набор ProcessorCount задач в главном потоке
                    for (int i = 0; i < ProcessorCount && (index + i) < tasksCount && dispatcherIsActive; ++i)
                    {
                        // These calls run one after another on the worker thread, and all of them
                        // finish before any thread of the batch is started.
                        globalTask(index + i);
                    }

                    // Выполняем задачи параллельно
                    for (int i = 0; i < ProcessorCount && (index + i) < tasksCount && dispatcherIsActive; ++i)
                    {
                        Threads[i] = new Thread(IndividualTaskAbortSafe);
                        // The boxed index becomes the param that individualTask receives.
                        Threads[i].Start(index + i);
                    }

                    // This loop does not test the flag, so threads already started are waited for
                    // even after Stop.
                    for (int i = 0; i < ProcessorCount && (index + i) < tasksCount; ++i)
                    {
                        if (Threads[i] != null && Threads[i].ThreadState != ThreadState.Unstarted)
                        {
                            Threads[i].Join();
                        }
                    }

                    index += ProcessorCount;
                }                

                // Clearing the flag on normal completion makes a later Stop return without joining
                // or aborting.
                dispatcherIsActive = false;               
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }           
        }        
    }    
}
