using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.Generic;

namespace DorreZo.Utils
{
  /// <summary>
  /// GDI+ helpers for resizing and scaling images and encoding them as JPEG or PNG, with codecs
  /// cached by lowercase MIME type.
  /// </summary>
  public class JpegUtility
  {
		private const int JPEG_IMAGE_QUALITY = 90;

		public JpegUtility() { }
		
		public static Dictionary<String,ImageCodecInfo> Encoders
		{
			get 
			{
				// accesses to the encoders are synchronized so it is thread safe.
				lock(_lockobject)
				{
					if (encoders == null)
					{
						encoders = new Dictionary<String, ImageCodecInfo>();
					}
					// Filled on first use under the lock; the first codec found for a MIME type
					// wins.
					if (encoders.Count == 0) 
					{
						foreach (ImageCodecInfo ici in ImageCodecInfo.GetImageEncoders()) 
						{
							if (!encoders.ContainsKey(ici.MimeType.ToLower())) 
								encoders.Add(ici.MimeType.ToLower(), ici);
						}
					}
				}
				return encoders;
			}
		}

		public static Dictionary<String,ImageCodecInfo> Decoders
		{
			get 
			{
				// accesses to the decoders are synchronized so it is thread safe.
				lock(_lockobject)
				{
					if (decoders == null)
					{
						decoders = new Dictionary<String, ImageCodecInfo>();
					}
					if (decoders.Count == 0) 
					{
						foreach (ImageCodecInfo ici in ImageCodecInfo.GetImageDecoders()) 
						{
							if (!decoders.ContainsKey(ici.MimeType.ToLower())) 
								decoders.Add(ici.MimeType.ToLower(), ici);
						}
					}
				}
				return decoders;
			}
		}

    /// <summary>
    /// resize image to new width/height  without maintaining the aspect ratio
    /// </summary>
    /// <param name="image">The image</param>
    ///<param name="width">New width of the image</param>
    ///<param name="height">New height of the image</param>
    public static Bitmap ResizeImage(Image image, int width, int height)
    {
			var destImage = new Bitmap(width, height);

			using (Graphics graphics = Graphics.FromImage(destImage))
			{
				graphics.CompositingQuality = CompositingQuality.HighQuality;
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = SmoothingMode.HighQuality;

				graphics.DrawImage(image, 0, 0, destImage.Width, destImage.Height);
			}

			return destImage;
    }

    /// <summary>
    /// scale an image to maximal with or maximal height
    /// </summary>
    /// <param name="image">The image</param>
    ///<param name="maxWidth">Max width of the image</param>
    ///<param name="maxHeight">Max height of the image</param>
    ///<returns>The scaled image as a Bitmap</returns>
    public static Bitmap ScaleImage(Image image, int maxWidth, int maxHeight)
    {
			// Fits the image inside the box and centres it. For example, 1920x1080 into 800x800
			// gives ratio min(0.4167, 0.7407) = 0.4167, a 800x450 image and offsetY 400 - 225 =
			// 175.
			var ratioX = (double)maxWidth / image.Width;
			var ratioY = (double)maxHeight / image.Height;
			var ratio = Math.Min(ratioX, ratioY);

			var newWidth = (int)(image.Width * ratio);
			var newHeight = (int)(image.Height * ratio);

			// The canvas is always the full box size, so the bands around the image stay
			// transparent.
			Bitmap bmp = new Bitmap(maxWidth, maxHeight);
			using (Graphics graph = Graphics.FromImage(bmp))
			{
				int offsetY = (maxHeight / 2) - (newHeight / 2);
				int offsetX = (maxWidth / 2) - (newWidth / 2);

				graph.DrawImage(image, offsetX, offsetY, newWidth, newHeight);
			}

			return bmp;
    }


    /// <summary>
    /// Save jpeg image to path using given quality
    /// </summary>
    /// <param name="path">The path to save to, including filename.</param>
    /// <param name="image">The image to save as a jpeg</param>
    /// <param name="quality">quality percentage as a whole number between 0 and 100</param>
    public static void SaveJpeg(string path, Image image, int quality)
    {
			// Quality outside 0 to 100 falls back to 90 rather than raising an error.
			if (quality < 0 || quality > 100)
			{
				quality = JPEG_IMAGE_QUALITY;
			}

			var qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
			EncoderParameter ratio = new EncoderParameter(qualityEncoder, quality);
			ImageCodecInfo codecInfo = GetEncoderInfo("image/jpeg");
			EncoderParameters encoderParams = new EncoderParameters(1);
			encoderParams.Param[0] = ratio;
			image.Save(path, codecInfo, encoderParams);
    }


    /// <summary>
    /// Save jpeg source image to path using given quality
    /// </summary>
    /// <param name="path">The path to save to, including filename.</param>
    /// <param name="sourceFile">An image file to save as a jpeg.</param>
    /// <param name="quality">quality percentage as a whole number between 0 and 100</param>
    public static void SaveJpeg(string path, string sourceFile, int quality)
    {
			using Bitmap image = new Bitmap(sourceFile);

			if (quality < 0 || quality > 100)
			{
				quality = JPEG_IMAGE_QUALITY;
			}
			
			var qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
			EncoderParameter ratio = new EncoderParameter(qualityEncoder, quality);
			ImageCodecInfo codecInfo = GetEncoderInfo("image/jpeg");
			EncoderParameters encoderParams = new EncoderParameters(1);
			encoderParams.Param[0] = ratio;
			image.Save(path, codecInfo, encoderParams);
    }

    /// <summary>
    /// Encode an image as jpeg using given quality
    /// </summary>
    /// <param name="image">The image to encode.</param>
    /// <param name="quality">quality percentage as a whole number between 0 and 100</param>
    /// <returns>The encoded bytes</returns>
    public static byte[] GetJpegData(Image image, int quality)
    {
			if (quality < 0 || quality > 100)
			{
				quality = JPEG_IMAGE_QUALITY;
			}
			
			var qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
			EncoderParameter ratio = new EncoderParameter(qualityEncoder, quality);
			ImageCodecInfo codecInfo = GetEncoderInfo("image/jpeg");
			EncoderParameters encoderParams = new EncoderParameters(1);
			encoderParams.Param[0] = ratio;

			MemoryStream tempStream = new MemoryStream();
			image.Save(tempStream, codecInfo, encoderParams);
			return tempStream.ToArray();
    }

    /// <summary>
    /// Encode an image as png using given quality
    /// </summary>
    /// <param name="image">The image to encode.</param>
    /// <param name="quality">quality percentage as a whole number between 0 and 100</param>
    /// <returns>The encoded bytes</returns>
    public static byte[] GetPngData(Image image, int quality)
    {
			if (quality < 0 || quality > 100)
			{
				quality = JPEG_IMAGE_QUALITY;
			}
			
			var qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
			EncoderParameter ratio = new EncoderParameter(qualityEncoder, quality);
			// The PNG encoder is given the same quality parameter as JPEG.
			ImageCodecInfo codecInfo = GetEncoderInfo("image/png");
			EncoderParameters encoderParams = new EncoderParameters(1);
			encoderParams.Param[0] = ratio;

			MemoryStream tempStream = new MemoryStream();
			image.Save(tempStream, codecInfo, encoderParams);
			return tempStream.ToArray();
    }


    /// <summary> 
    /// Returns the image encoder with the given mime type 
    /// </summary> 
    private static ImageCodecInfo GetEncoderInfo(String mimeType)
    {
			// Keys were stored lowercase, so the lookup is lowercased too; an unknown type returns
			// null.
			mimeType = mimeType.ToLower();

			ImageCodecInfo foundCodec = null;
			if (Encoders.ContainsKey(mimeType))
			{
				foundCodec = Encoders[mimeType];
			}

			return foundCodec;
    }

    /// <summary> 
    /// Returns the image decoder with the given mime type 
    /// </summary> 
    private static ImageCodecInfo GetDecoderInfo(String mimeType)
    {
			mimeType = mimeType.ToLower();

			ImageCodecInfo foundCodec = null;
			if (Decoders.ContainsKey(mimeType))
			{
				foundCodec = Decoders[mimeType];
			}

			return foundCodec;
    }

		private static Dictionary<String, ImageCodecInfo> encoders = null;
		private static Dictionary<String, ImageCodecInfo> decoders = null;
		private static object _lockobject = new object();
  }
}
