/// <summary>
/// Callback that receives the native alert button the user pressed.
/// </summary>
public delegate void NativeAlertCallback(NativeAlertButton clickedButton);
