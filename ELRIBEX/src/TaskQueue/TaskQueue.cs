/*
 * Runs queued async delegates one at a time in FIFO order, awaiting each before it starts the
 * next, and reports completion through a shared TaskCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TaskQueue
{
    public class TaskQueue
    {
        private Queue<Func<Task>> queue;
        private bool isRunning;
        private bool isStarted;
        private bool isRunCompleted;

        /// <summary>
        /// Created by the first ProcessQueueAsync call and never reset, so later calls await that
        /// first run and do not drain items enqueued after it.
        /// </summary>
        private TaskCompletionSource Proccess = null;
        public bool IsRunning => isRunning;
        public bool IsStarted => isStarted;
        public bool IsRunCompleted => isRunCompleted;

        public TaskQueue()
        {
            queue = new Queue<Func<Task>>();
            isRunning = false;
            isStarted = false;
            isRunCompleted = false;
        }

        public void Enqueue(Func<Task> task)
        {
            queue.Enqueue(task);
        }

        public async Task ProcessQueueAsync()
        {
            // A concurrent caller waits for the current run and gets its exception if it fails.
            if (Proccess != null)
            {
                await Proccess.Task;
                return;
            }
            Proccess = new TaskCompletionSource();

            isRunning = true;
            isRunCompleted = false;

            try
            {
                while (queue.Count > 0)
                {
                    var task = queue.Dequeue();
                    // An exception escapes here and is also handed to anyone awaiting the
                    // completion source.
                    await task();
                }
            }
            catch (Exception ex)
            {
                // isRunCompleted stays false when a delegate throws, and the remaining items stay
                // queued.
                isRunning = false;
                Proccess.TrySetException(ex);
                throw;
            }

            isRunning = false;
            isRunCompleted = true;

            Proccess.TrySetResult();
        }
    }

}
