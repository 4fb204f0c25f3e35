// Stand-in for Facebook.Unity.Editor(.Dialogs) (Facebook SDK for Unity, editor mock dialogs): the login dialog's URL that the game sets.
namespace Facebook.Unity.Editor
{
    public abstract class EditorFacebookMockDialog
    {
    }
}

namespace Facebook.Unity.Editor.Dialogs
{
    public class MockLoginDialog : Facebook.Unity.Editor.EditorFacebookMockDialog
    {
        public static string LoginUrl { get; set; }
    }
}
