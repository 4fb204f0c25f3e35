// Stand-in for Amazon.Runtime (AWS SDK for .NET, Unity build): credentials, requests and responses, the callback style of
// the async calls with their options, and the service exception.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Amazon.Runtime
{
    public abstract class AWSCredentials
    {
    }

    public abstract class AmazonWebServiceRequest
    {
    }

    public class AmazonWebServiceResponse
    {
    }

    public class AmazonServiceException : Exception
    {
        public AmazonServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class AsyncOptions
    {
        // As in the SDK: callbacks run on Unity's main thread unless the caller says otherwise.
        public bool ExecuteCallbackOnMainThread { get; set; } = true;

        public object State { get; set; }
    }

    public class AmazonServiceResult<TRequest, TResponse>
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse
    {
        public AmazonServiceResult(TRequest request, TResponse response, Exception exception, object state)
        {
            Request = request;
            Response = response;
            Exception = exception;
            State = state;
        }

        public TRequest Request { get; }

        public TResponse Response { get; }

        public Exception Exception { get; }

        public object State { get; }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject)
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse;

    // The SDK's main-thread dispatcher: callbacks posted from worker threads run in the engine's next frame.
    internal static class MainThreadDispatcher
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        static MainThreadDispatcher()
        {
            EngineLoop.EngineUpdate += Drain;
        }

        public static void Post(Action action)
        {
            queue.Enqueue(action);
        }

        static void Drain()
        {
            while (queue.TryDequeue(out var action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
