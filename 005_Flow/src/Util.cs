/*
 * Static helpers that load an image from application resources and strip characters from text.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Flow
{
  public class Util
  {
    public static Image LoadImageFromResource(string relativeUriString)
    {
      var ri = Application.GetResourceStream(new Uri(relativeUriString, UriKind.Relative));
      var bi = new BitmapImage();
      bi.BeginInit();
      bi.StreamSource = ri.Stream;
      bi.EndInit();
      return new Image { Source = bi };

    }
    public static string RemoveSpecialCharacters(string str)
    {
      // Keeps only ASCII letters, digits, underscore and period, so "my file-1.jpg" becomes
      // "myfile1.jpg".
      return Regex.Replace(str, "[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled);
    }
  }
}
