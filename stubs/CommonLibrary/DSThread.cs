// Stand-in for the maker's utility library (CommonLibrary): background work on the thread pool.
using System;
using System.Threading.Tasks;
using CommonLibrary.Logger;

namespace CommonLibrary.Thread
{
    public static class DSThread
    {
        public static void RunInBackground(Action action)
        {
            Task.Run(action).ContinueWith(LogFailure, TaskContinuationOptions.OnlyOnFaulted);
        }

        public static void RunInBackground(Func<Task> action)
        {
            Task.Run(action).ContinueWith(LogFailure, TaskContinuationOptions.OnlyOnFaulted);
        }

        private static void LogFailure(Task task)
        {
            DSLog.Write("[error] " + task.Exception.GetBaseException());
        }
    }
}
