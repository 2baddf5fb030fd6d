/*
 * Converts a channel ID from a WPF binding into that channel's graphic, fetched from the server's
 * thumbnailer URL. Convert first looks in a static dictionary keyed by channel ID. On a miss it
 * builds the URL with GetImagePath and starts an asynchronous BitmapImage load through
 * CreateThumbnail. The bitmap is cached only while it is still downloading, so every later binding
 * for that channel shares the same bitmap object.
 */
using System;
using System.Collections.Generic;

using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Diagnostics;
using DorreZo.Utils;
using DorreZo.Manager;
using DorreZo.Models;
using RestSharp;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace DorreZo.GraphicsUtils
{
    /// <summary>
    /// Used as a one-way binding converter: ConvertBack only returns null.
    /// </summary>
    class ImageLoadHelper: IValueConverter
    {
        /// <summary>
        /// Created once when the class is first used and handed out through Instance.
        /// </summary>
        private static readonly ImageLoadHelper _imageLoadHelper = new ImageLoadHelper();
        public static ImageLoadHelper Instance
        {
            get {
                if (_imageLoadHelper == null)
                {
                    new ImageLoadHelper();
                }
                
                return _imageLoadHelper;
            }
        } 
        /// <summary>
        /// Static, so the cache is shared by every converter instance, including ones that bindings
        /// create on their own. A channel ID stays mapped to its first bitmap for the life of the
        /// process.
        /// </summary>
        public static Dictionary<int, BitmapImage> _channelGraphics = new Dictionary<int, BitmapImage>();

        /// <summary>
        /// Create thumbnails
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        private BitmapImage CreateThumbnail(string imagePath)
        {
            try
            {

                // The bitmap is not frozen, so it belongs to the thread that creates it, normally
                // the UI thread that runs the binding.
                BitmapImage scaledImage = new BitmapImage();
                scaledImage.BeginInit();
                // UriKind.Absolute makes a malformed base URL throw here; the catch below logs it
                // and returns null.
                scaledImage.UriSource = new Uri(imagePath, UriKind.Absolute);
                scaledImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                // Both handlers are attached before EndInit, because EndInit is what starts the
                // load. Failures that occur after that point raise these events rather than
                // throwing.
                scaledImage.DownloadFailed += new EventHandler<ExceptionEventArgs>(BitmapDownloadFailed);
                scaledImage.DecodeFailed += new EventHandler<ExceptionEventArgs>(BitmapDownloadFailed);
                scaledImage.EndInit();
                return scaledImage;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CreateThumbnail:: Error in creating thumbnails:: " + ex.Message);
                LogManager.Instance.Log("CreateThumbnail:: Error in creating thumbnails:: " + ex.Message, 1);
                return null;
            }
        }
        private void BitmapDownloadFailed(object o, EventArgs e)
        {
        }
        private string GetImagePath(int id)
        {
            // The tmp value is the current tick count, so each call yields a distinct URL that no
            // HTTP cache can serve. Because results are cached by ID, this request is made once
            // per channel.
            return PlayerApp.WCF_BASE_URL + "/thumbnailer.ashx?ID=" + id.ToString() + "&WHAT=CHANNELGRAPHIC&th=NIGHTTHEME&tmp=" + DateTime.Now.Ticks.ToString() + "&nodef=0&tn=120";
        }
        
        /// <summary>
        /// value must be a boxed int; any other type makes the unboxing casts throw
        /// InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (_channelGraphics == null)
                _channelGraphics = new Dictionary<int, BitmapImage>();
            BitmapImage scaledImage = GetAlreadyLoadedGraphics((int)value);
            if (scaledImage == null)
            {
                BitmapImage img = CreateThumbnail(GetImagePath((int)value));
                // Only a bitmap that is still downloading after EndInit is stored and returned.
                // Otherwise null is returned, and the next call for that ID tries again.
                if (img != null && img.IsDownloading)
                {
                    _channelGraphics.Add((int)value, img);
                    return img;
                }
              
            }

            return scaledImage;
        }
        private BitmapImage GetAlreadyLoadedGraphics(int channelID)
        {

            BitmapImage bitMap;
            if (_channelGraphics.TryGetValue(channelID, out bitMap))
            {
                return bitMap;
            }
                

            return null;
        }
        private void ClearGraphicsInfoFromDictionary()
        {
            if (_channelGraphics != null)
                _channelGraphics.Clear();
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
