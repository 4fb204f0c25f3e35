// The player's identity in the AWS Cognito identity pool, sent with receipts for validation. Cognito is not part of
// this project (no identity pool is configured), so no identity is ever received and the id stays empty.
public class AWSCognito
{
    private static readonly AWSCognito instance = new AWSCognito();

    public static AWSCognito Instance
    {
        get { return instance; }
    }

    public string IdentityId { get; private set; }
}
