// Stand-in for Amazon.SecurityToken.Model.Credentials (AWS SDK for .NET, Unity build): an access key pair used as credentials.
using Amazon.Runtime;

namespace Amazon.SecurityToken.Model
{
    public class Credentials : AWSCredentials
    {
        public string AccessKeyId { get; set; }

        public string SecretAccessKey { get; set; }
    }
}
