/*
 * Empty user control; PlImageList reads its DataContext to find an item's data.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteLin.ImageThumbnailer
{
  public partial class DataHolderControl : UserControl
  {

    public DataHolderControl()
    {
      InitializeComponent();
    }

  }
}
