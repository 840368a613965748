/*
 * Describes one background image file for a picker: its path, names, premium flag and a small
 * preview. The constructor derives all of these from the path and decodes a thumbnail 200 pixels
 * wide.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.IO;

namespace Flow.Schema.LinqModel.DataContext.FlowMaster
{
    public class GreenScreenBackground
    {
        private string _fullPath { get; set; }

        public string FullPath { get { return _fullPath; } }

        private string _displayName { get; set; }

        public string DisplayName { get { return _displayName; } }

        public string DisplayNameB { get { return _displayName; } }


        private string _fileName { get; set; }

        public string FileName { get { return _fileName; } }

        private bool _isPremium { get; set; }

        public bool IsPremium { get { return _isPremium; } }

        private BitmapImage _backgroundImage { get; set; }

        public BitmapImage BackgroundImage { get { return _backgroundImage; } }

        public GreenScreenBackground(string pathToFile)
        {
            _fullPath = pathToFile;
            _fileName = new FileInfo(pathToFile).Name;
            // Takes the text before the first dot, so beach.sky.jpg gives beach.
            _displayName = _fileName.Split(".".ToCharArray())[0]; // file name without extension
            // The lowercased check covers the whole path, so a folder named Premium marks every
            // file inside it.
            if (pathToFile.ToLower().Contains("premium"))
            {
                _isPremium = true;
            }
            else
            {
                _isPremium = false;
            }

            // Failures while loading, such as a relative path that the Uri constructor rejects,
            // are swallowed so construction still completes.
            try
            {
                _backgroundImage = new BitmapImage();
                _backgroundImage.BeginInit();
                // OnLoad reads the file during EndInit, so the file is not held open afterwards.
                _backgroundImage.CacheOption = BitmapCacheOption.OnLoad;
                _backgroundImage.UriSource = new Uri(pathToFile);

                _backgroundImage.DecodePixelWidth = 200;
                _backgroundImage.EndInit();

            }
            catch 
            {
            } 
        }
    }
}
