/*
 * Helpers for reading a Task's outcome and for handing follow-up work to
 * ActionUtils.CallInForeground. GetErrorMessage and IsSuccessful only read status flags and
 * Exception, so both can be called on an unfinished task. The FromException pair return tasks that
 * are already faulted.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using ZensaLor;

public static class TaskExtensions
{
        public static string GetErrorMessage(this Task task)
        {
            if (task.Exception != null)
            {
                // Task.Exception is typed AggregateException, so each inner message gets its own
                // numbered line: two inner errors "A" and "B" give "Error 1: A\nError 2: B\n".
                if (task.Exception is AggregateException)
                {
                    StringBuilder sb = new StringBuilder();
                    var ex = task.Exception;
                    for (int i = 0; i < ex.InnerExceptions.Count; i++)
                    {
                        sb.AppendFormat("Error {0}: {1}\n", i + 1, ex.InnerExceptions[i].Message);
                    }
                    return sb.ToString();
                }
                return (task.Exception as Exception).Message;
            }
            if (task.IsCanceled)
            {
                return "The task was cancelled";
            }
            if (task.IsFaulted)
            {
                return "The task faulted";
            }
            // A task that succeeded or is still running falls through to an empty string.
            return string.Empty;
        }
		
        /// <summary>
        /// Returns true if the task completed successfully, false otherwise.
        /// </summary>
        public static bool IsSuccessful (this Task task)
        {
                // IsCompleted is also true for cancelled and faulted tasks, so the two negations
                // narrow it to a clean finish; a running task gives false.
                return !task.IsCanceled && !task.IsFaulted && task.IsCompleted;
        }
		
		/// <summary>
        /// Returns true if the task completed successfully, false otherwise.
        /// </summary>
        public static bool IsSuccessful<T> (this Task<T> task)
        {
                return !task.IsCanceled && !task.IsFaulted && task.IsCompleted;
        }
		

        /// <summary>
        /// Continues a task inside the ActionUtils.CallInForeground() call
        /// </summary>
        /// <param name="task">Task.</param>
        /// <param name="action">Action.</param>
        public static void ContinueWithInForeground (this Task task, Action<Task> action)
        {
                // No continuation options are passed, so the action runs after success, fault or
                // cancellation alike and must check t itself; the continuation task is dropped, so
                // callers cannot wait on it.
                task.ContinueWith (t => 
                {
			ActionUtils.CallInForeground (
				() => {
					ActionUtils.TryCall (action, t);
				}
			);			
		});
        }
		
		/// <summary>
        /// Continues a task inside the ActionUtils.CallInForeground() call
        /// </summary>
        /// <param name="task">Task.</param>
        /// <param name="action">Action.</param>
        public static void ContinueWithInForeground <T>(this Task<T> task, Action<Task<T>> action)
        {
                task.ContinueWith ((t) => 
                {
			ActionUtils.CallInForeground (
				() => {
					ActionUtils.TryCall (action, t);
				}
			);			
		});
        }
	
	public static Task<T> FromException<T> (Exception exception)
	{
		// The fresh source is completed at once, so the returned task is already faulted.
		var tcs = new TaskCompletionSource<T>();
		tcs.SetException(exception);
		return tcs.Task;
	}
	
	public static Task<T> FromException<T> (AggregateException aggregateException)
	{
		var tcs = new TaskCompletionSource<T>();
		tcs.SetException(aggregateException);
		return tcs.Task;
	}
}
