/*
 * Builds and converts images. It makes a QR bitmap from a string, and a 320×480 card with fixed
 * text lines above that QR. It converts a GDI+ Bitmap or raw bytes into a WPF BitmapImage, and
 * dumps a bitmap as 16 bits per pixel. CreateBitmapImage passes its canvas through
 * BitmapToImageSource, and imageToBytea calls ResizeImage to force the 320×480 size before reading
 * pixels.
 */
using Dapper;
using medicine.DataContext;
using QRCoder;
using RestSharp;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Media.Imaging;

namespace medicine.Resources
{
    public class CusImg
    {
        public static Bitmap GeneratorQR(string inputString)
        {
            QRCodeGenerator gen = new QRCodeGenerator();

            // Level L is the lowest error-correction level, so a given string needs the fewest
            // modules.
            QRCodeData qrcodeData = gen.CreateQrCode(inputString, QRCodeGenerator.ECCLevel.L);
            QRCode qrCode = new QRCode(qrcodeData);

            // Each module is 10 pixels wide, so the bitmap's side grows with the length of the
            // string.
            Bitmap qrCodeImage = qrCode.GetGraphic(10);

            return qrCodeImage;
        }
        public static BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                memory.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the pixels during EndInit, so the image stays usable after the
                // using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }
        public static System.Windows.Media.Imaging.BitmapImage LoadImage(byte[] imageData)
        {
            // Null or empty data returns null instead of an image, so callers must handle null.
            if (imageData == null || imageData.Length == 0) return null;
            var image = new System.Windows.Media.Imaging.BitmapImage();
            using (var mem = new System.IO.MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            // Freezing makes the image read-only and usable from threads other than the one that
            // created it.
            image.Freeze();
            return image;
        }
        public static BitmapImage CreateBitmapImage(Bitmap qr)
        {
            Bitmap finalImage = new Bitmap(320, 480);

            using (Graphics g = Graphics.FromImage(finalImage))
            {
                g.Clear(Color.White);

                RectangleF headerRect = new RectangleF(10, 10, 300, 30);
                StringFormat format = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                };
                Color customColor = ColorTranslator.FromHtml("#933eea");

                Font font = new Font("Tahoma", 25, System.Drawing.FontStyle.Bold);
                // Each line is centred horizontally on x = 160 and vertically on its y value, at y
                // = 20, 50, 110 and 150.
                g.DrawString("CỬA HÀNG MẪU", font
                    , Brushes.Blue, (finalImage.Width / 2), 20, format);
                g.DrawString("LOGO NGÂN HÀNG - BIDV", font, Brushes.Yellow, new PointF(finalImage.Width / 2,
                    50), format);
                g.DrawString("0000000000", font, Brushes.Yellow, new PointF(finalImage.Width / 2,
                    110), format);
                g.DrawString("Số tiền: 1.500.000 đ", font, Brushes.Green, new PointF(finalImage.Width / 2,
                    150), format);

                headerRect = new RectangleF(10, 50, 300, 20);

                // Draw the image
                g.DrawImage(qr, 0, 160, 320, 320);
            }

            return BitmapToImageSource(finalImage);
        }
        public static byte[] imageToBytea(Bitmap bm, int DisplayWidth, int DisplayHeight)
        {
            // The size is fixed at 320×480 whatever DisplayWidth and DisplayHeight are, and the
            // image is mirrored left to right before its pixels are read.
            bm = ResizeImage(bm, 320, 480);
            bm.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
            // The loops write 320 × 480 × 2 = 307,200 bytes, so DisplayWidth × DisplayHeight must
            // be at least 153,600 or the indexing throws.
            byte[] _data = new byte[DisplayWidth * DisplayHeight * 2];
            int _counter = 0;
            // Pixels go out column by column: all 480 rows of x = 0, then all rows of x = 1, and
            // so on.
            for (int i = 0; i < 320; i++)
            {
                for (int j = 0; j < 480; j++)
                {
                    Color c = bm.GetPixel(i, j);
                    // Each channel is cut to 5 bits: red fills bits 11–15, green bits 6–10 and
                    // blue bits 0–4, and bit 5 stays zero. White gives 0xF800 | 0x07C0 | 0x1F =
                    // 0xFFDF, which is stored high byte first as FF DF.
                    int col = ((((c.R / 8) << 11) | ((c.G / 8) << 6) | (c.B / 8)) | 0x0000);
                    _data[_counter] = (byte)((col & 0xFF00) >> 8);
                    _data[_counter + 1] = (byte)(col & 0xFF);
                    _counter += 2;
                }
            }
            return _data;
        }
        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            var destRect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Mirrored tiling makes samples taken past the edges use mirrored pixels
                    // instead of blank space, which avoids a faint border after bicubic scaling.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }
    }
}
