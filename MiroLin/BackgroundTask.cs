using System;
using System.ComponentModel;


namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// One queued background job; the task type identifies it so matching tasks can be found and
    /// removed from the queue.
    /// </summary>
    class BackgroundTask
    {
        //
        // added TaskType and == operators here so that we can compare and remove tasks from the queue
        //
        public BackgroundTask(String caption, BACKGROUND_WORKER_TASKS taskType)
        {   Caption = caption;
            TaskType = taskType;
        }
        /// <summary>
        /// True when the task type's integer value equals t.
        /// </summary>
        public Boolean HasTaskType(Int32 t)
        {
            return (Int32)TaskType == t;
        }
        public String Caption;
        public Boolean Succeeded;
        public BackgroundWorker AlreadyHandledBy;
        public BACKGROUND_WORKER_TASKS TaskType;
    }
}
