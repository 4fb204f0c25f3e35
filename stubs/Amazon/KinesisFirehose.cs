// Stand-in for Amazon.KinesisFirehose (AWS SDK for .NET, Unity build): the Firehose client. The service cannot be reached
// from here, so every put ends in the SDK's error path: the callback's result carries an AmazonServiceException.
using System;
using System.Net;
using System.Threading;
using Amazon.KinesisFirehose.Model;
using Amazon.Runtime;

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
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            options = options ?? new AsyncOptions();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var result = new AmazonServiceResult<PutRecordRequest, PutRecordResponse>(
                    request, null, Unreachable(), options.State);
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
                    callback(result);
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
