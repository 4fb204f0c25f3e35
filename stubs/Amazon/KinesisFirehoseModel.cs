// Stand-in for Amazon.KinesisFirehose.Model (AWS SDK for .NET, Unity build): the PutRecord request, its response and the record.
using System.IO;
using Amazon.Runtime;

namespace Amazon.KinesisFirehose.Model
{
    public class Record
    {
        public MemoryStream Data { get; set; }
    }

    public class PutRecordRequest : AmazonWebServiceRequest
    {
        public string DeliveryStreamName { get; set; }

        public Record Record { get; set; }
    }

    public class PutRecordResponse : AmazonWebServiceResponse
    {
        public string RecordId { get; set; }
    }
}
