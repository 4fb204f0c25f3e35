// Stand-in for Amazon.KinesisFirehose (AWS SDK for .NET, Unity build): the Firehose client. The service cannot be reached
// from here, so every put ends in the SDK's error path: the callback's result carries an AmazonServiceException (an
// ObjectDisposedException once the client is disposed, as a retry after the game's quit meets it).
using System;
using System.Net;
using System.Threading;
using Amazon.KinesisFirehose.Model;
using Amazon.Runtime;
using UnityEngine;

namespace Amazon.KinesisFirehose
{
    public interface IAmazonKinesisFirehose : IDisposable
    {
        void PutRecordAsync(PutRecordRequest request,
            AmazonServiceCallback<PutRecordRequest, PutRecordResponse> callback, AsyncOptions options = null);
    }

    public class AmazonKinesisFirehoseClient : IAmazonKinesisFirehose
    {
        readonly RegionEndpoint region;
        volatile bool disposed;

        public AmazonKinesisFirehoseClient(AWSCredentials credentials, RegionEndpoint region)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }
            this.region = region ?? throw new ArgumentNullException(nameof(region));
        }

        string ServiceUrl
        {
            get { return "https://firehose." + region.SystemName + ".amazonaws.com/"; }
        }

        public void PutRecordAsync(PutRecordRequest request,
            AmazonServiceCallback<PutRecordRequest, PutRecordResponse> callback, AsyncOptions options = null)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            options = options ?? new AsyncOptions();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // The response is null here on every put, whereas the SDK returns a
                // PutRecordResponse when a put succeeds.
                var result = new AmazonServiceResult<PutRecordRequest, PutRecordResponse>(
                    request, null, disposed ? new ObjectDisposedException(GetType().FullName) : Unreachable(), options.State);
                if (callback == null)
                {
                    return;
                }
                if (options.ExecuteCallbackOnMainThread)
                {
                    MainThreadDispatcher.Post(() => callback(result));
                }
                else
                {
                    try
                    {
                        callback(result);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            });
        }

        Exception Unreachable()
        {
            var web = new WebException("Unable to connect to " + ServiceUrl + ": no network route to the service.",
                WebExceptionStatus.ConnectFailure);
            return new AmazonServiceException("A WebException with status ConnectFailure was thrown.", web);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
