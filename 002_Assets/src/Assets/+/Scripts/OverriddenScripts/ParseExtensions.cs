using System;
using System.Text;
using System.Threading.Tasks;
using ZensaLor;
using UnityEngine;

public static class ParseExtensions {
    
	// Reports the error caused by an erroneous task.
	public static string GetErrorMessage(this Task task) {
		if (task.Exception != null) {
			if (task.Exception is AggregateException) {
				var stringBuilder = new StringBuilder();
				var exception = task.Exception;
				for (int i = 0; i < exception.InnerExceptions.Count; i++) {
                    stringBuilder.AppendFormat("Error {0}: {1}\n", i + 1,
						exception.InnerExceptions[i].Message);
				}
				return stringBuilder.ToString();
			}
			return task.Exception.Message;
		}
		
		if (task.IsCanceled) {
			return "The task was cancelled";
		}

        if (task.IsFaulted) {
            return "The task faulted";
        }

		return String.Empty;
	}

    // An extensions to Task to get just the completed status of a task.
    public static bool IsSuccessful(this Task task) {
        // IsCompleted is also true for faulted and cancelled tasks, so both have to be excluded.
        return !task.IsCanceled && !task.IsFaulted && task.IsCompleted;
	}

    // A generic extensions to Task<T> to get just the completed status of a
    // task.
    public static bool IsSuccessful<T>(this Task<T> task) {
        return !task.IsCanceled && !task.IsFaulted && task.IsCompleted;
    }


    /// <summary>
    /// The action is passed to ActionUtils.CallInForeground rather than run on the continuation's
    /// own thread.
    /// </summary>
    public static void ContinueWithInForeground(this Task task, Action<Task> action) {
        task.ContinueWith(t => {
            ActionUtils.CallInForeground(() => {
                ActionUtils.TryCall(action, t);    
            });
        });
    }

    public static void ContinueWithInForeground<T>(this Task<T> task, Action<Task<T>> action) {
        task.ContinueWith(t => {
            ActionUtils.CallInForeground(() => {
                ActionUtils.TryCall(action, t);
            });
        });
    }
}
