/// <summary>
/// Asynchronous reachability check and app receipt validation through callbacks, plus synchronous
/// reachability and transaction queries.
/// </summary>
public interface IIOSIAPValidator
{
    bool IsReachable { get; }

    void CheckReachability(string productId, System.Action<bool> onCompleted);

    bool IsTransactionValid(string transactionId);

    void ValidateAppReceipt(System.Action<IOSIAPValidator.ValidationResult, IOSIAPValidator.ReceiptType> onCompleted);
}
