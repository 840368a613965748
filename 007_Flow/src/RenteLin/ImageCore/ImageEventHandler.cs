namespace RenteLin.ImageCore
{
  /// <summary>
  /// Handler of ImageLoader.ImageLoaded and ImageLoaderPool.ImageLoaded.
  /// </summary>
  public delegate void ImageEventHandler(object sender, ImageEventArgs args);
}
