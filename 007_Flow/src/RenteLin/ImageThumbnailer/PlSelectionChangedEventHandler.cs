namespace RenteLin.ImageThumbnailer
{
  /// <summary>
  /// Handler of PlImageList.SelectionChanged.
  /// </summary>
  public delegate void PlSelectionChangedEventHandler(object sender, PlSelectionChangedEventArgs e);
}
