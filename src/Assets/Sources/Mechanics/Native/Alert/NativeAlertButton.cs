/// <summary>
/// Buttons a native alert can report: OK is 0 and Cancel is 1.
/// </summary>
public enum NativeAlertButton
{
    OK,
    Cancel
}
