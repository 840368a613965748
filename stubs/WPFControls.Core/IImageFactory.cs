// Stand-in for WPFControls.Core.IImageFactory: the program only names it in a using alias
// (HotFolderController.cs), so the interface is empty.
namespace WPFControls.Core
{
    public interface IImageFactory
    {
    }
}
