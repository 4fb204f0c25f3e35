/*
 * Shows a native update-required alert whose button opens the download page and can quit the game.
 */
using UnityEngine;

public static class Alerts
{
    public static void ShowUpdateRequiredAlert( bool quitGame )
    {
        string message = LocalizationManager.Instance.Get( "alert.updateRequiredByServer" );
        NativeAlertCallback callback = button =>
        {
            Application.OpenURL( PlatformConstants.DownloadDAZW );

            // Quits only when the caller asked; otherwise the game keeps running after the link
            // opens.
            if ( quitGame )
            {
                Game.Quit();
            }
        };
        NativeAlert.Instance.Show( message, callback, LocalizationManager.Instance.Get( "gui.btn.updateConfirm" ) );
    }
}
