/*
 * Observable list of PlImage objects. AddImageDirectory appends one per file matching the pattern,
 * and each Add raises a collection change for bound views.
 */
using System.Collections.ObjectModel;
using System.IO;
using Flow.GreenScreen.Util;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using RenteLin.ImageCore;

namespace RenteLin.ImageThumbnailer
{
  public class PlImageListData : ObservableCollection<PlImage>
  {
    public void AddImageDirectory(string dirName, string searchPattern, SearchOption searchOption)
    {
      DirectoryInfo directory = new DirectoryInfo(dirName);
      FileInfo[] files = directory.GetFiles(searchPattern, searchOption);
      foreach ( FileInfo file in files)
      {
        this.Add(new PlImage(file.FullName));
      }
    }
  }
}
