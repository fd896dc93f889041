/*
 * Lets Unity async operations be awaited. UnityWebRequestAwaiter subscribes to the operation's
 * completed event in its constructor and resumes the stored continuation from it. The extension
 * method gives any AsyncOperation a Task awaiter that completes when that event fires.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.Networking;
using UnityEngine;
 
public class UnityWebRequestAwaiter : INotifyCompletion
{
     private UnityWebRequestAsyncOperation asyncOp;
     private Action continuation;
     public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation asyncOp)
     {
         this.asyncOp = asyncOp;
         asyncOp.completed += OnRequestCompleted;
     }
     public bool IsCompleted { get { return asyncOp.isDone; } }
     /// <summary>
     /// Await yields no value; the outcome stays on the request operation.
     /// </summary>
     public void GetResult() { }
     public void OnCompleted(Action continuation)
     {
         // Only one continuation is kept; a later call replaces it. A request that finished
         // before it was stored resumes it at once.
         this.continuation = continuation;
         if (asyncOp.isDone)
             continuation();
     }
     private void OnRequestCompleted(AsyncOperation obj)
     {
         continuation?.Invoke();
     }
}
 
public static class ExtensionMethods
{
     public static TaskAwaiter GetAwaiter(this AsyncOperation asyncOp)
     {
         var tcs = new TaskCompletionSource<object>();
         // Completes the Task with null, since the awaiter only needs the completion signal.
         asyncOp.completed += obj => { tcs.SetResult(null); };
         return ((Task)tcs.Task).GetAwaiter();
     }
}
