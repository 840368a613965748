// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult: how a common file dialog closed.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }
}
