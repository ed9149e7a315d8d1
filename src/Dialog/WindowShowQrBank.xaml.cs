/*
 * Shows a QR image in a window, set from raw bytes decoded by CusImg.LoadImage or from a ready
 * bitmap. A null input clears the image. waitPay reports whether an image is currently on display.
 */
using medicine.Resources;
using System.Windows;
using System.Windows.Media.Imaging;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowShowQrBank.xaml
    /// </summary>
    public partial class WindowShowQrBank : Window
    {
        public WindowShowQrBank()
        {
            InitializeComponent();
        }
        public void setIMG(byte[] input)
        {
            if (input == null)
                img.Source = null;
            else
                img.Source = CusImg.LoadImage(input);
        }
        public void setIMG(BitmapImage input)
        {
            if (input == null)
                img.Source = null;
            else
                img.Source = input;
        }
        public void clearQR()
        {
            img.Source = null;
        }
        /// <summary>
        /// Returns at once, true exactly when an image is shown. It does not wait for anything.
        /// </summary>
        public bool waitPay()
        {
            if (img.Source == null)
            {
                return false;
            }
            return true;
        }
    }
}
