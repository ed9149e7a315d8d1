/*
 * Drives a serial-attached 320×480 display. CheckMonitorCom finds the port, init builds the
 * SerialPort, and ShowDefault or ShowPicture then scale an image, pack it as RGB565 and push one
 * frame through SendData. init must run before any Show call, because SendData uses the static
 * port it creates. showQr records whether the last frame was the caller's picture or the default
 * background.
 */
using System.IO.Ports;
using System.Management;
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace medicine.Resources
{
    public class ExternalMonitorByCOM
    {
        private static SerialPort _serialPort;
        public static bool connected = false;
        public static bool showQr = false;
        /// <summary>
        /// Queries WMI for devices whose caption contains "(com" and returns the port of the first
        /// one whose PNPDeviceID ends in the fixed identifier, or "" if none matches. For the
        /// caption "USB Serial Device (COM5)", start points at "C" and the substring is "COM5".
        /// </summary>
        public static string CheckMonitorCom()
        {
            string comName = null;
            using var searcher = new ManagementObjectSearcher(
                "select * from win32_pnpentity where caption like '%(com%)'");
            foreach (var mo in searcher.Get())
            {
                string? name = mo["Caption"]?.ToString();
                string? deviceId = mo["PNPDeviceID"]?.ToString();
                string? desc = mo["Description"]?.ToString();

                string com = "";
                if (name != null && name.Contains("(COM"))
                {
                    int start = name.IndexOf("(COM") + 1;
                    int end = name.IndexOf(")", start);
                    com = name.Substring(start, end - start);
                }

                string pidvid = "N/A";
                if (!string.IsNullOrEmpty(deviceId))
                {
                    var parts = deviceId.Split('\\');
                    pidvid = parts.Last();
                }
                if (pidvid == "USB35INCHIPSV2")
                {
                    return com;
                }
            }
            searcher.Dispose();
            return "";
        }
        /// <summary>
        /// Only configures the port: 115200 baud, 8 data bits, no parity, one stop bit, with DTR
        /// and RTS raised. SendData opens it per frame, and connected is set without contacting the
        /// device.
        /// </summary>
        public static void init(string comport)
        {
            _serialPort = new SerialPort(comport, 115200, Parity.None, 8, StopBits.One);
            _serialPort.DtrEnable = true;
            _serialPort.RtsEnable = true;
            connected = true;
        }
        public static void ShowDefault()
        {
            RenderPicture("3248bg.png");
            showQr = false;
        }
        public static void ShowPicture(Bitmap picture)
        {
            RenderPicture(picture);
            showQr = true;
        }
        /// <summary>
        /// Stretches the picture to exactly 320×480 over white, ignoring aspect ratio. The caller
        /// keeps ownership of original.
        /// </summary>
        private static void RenderPicture(Bitmap original)
        {
            int targetWidth = 320;
            int targetHeight = 480;
            Bitmap resized = new Bitmap(targetWidth, targetHeight, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(resized))
            {
                g.Clear(Color.White);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                g.DrawImage(original, 0, 0, targetWidth, targetHeight);
            }

            // Convert sang RGB565
            var rgb565Data = ConvertToRGB565(resized);
            SendData(rgb565Data);
        }
        
        private static void RenderPicture(string file)
        {
            int targetWidth = 320;
            int targetHeight = 480;
            // Load và convert ảnh
            using Bitmap original = new Bitmap(file);
            using Bitmap resized = new Bitmap(targetWidth, targetHeight, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(resized))
            {
                g.Clear(Color.White);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                g.DrawImage(original, 0, 0, targetWidth, targetHeight);
            }

            // Convert sang RGB565
            var rgb565Data = ConvertToRGB565(resized);
            SendData(rgb565Data);
        }
        /// <summary>
        /// Packs red into the top 5 bits, green into the middle 6 and blue into the low 5, stored
        /// low byte first. Pure red gives 0xF800, sent as 0x00 then 0xF8. The flat i*3 indexing
        /// needs unpadded rows, which holds because 320 pixels take 960 bytes, a multiple of four.
        /// </summary>
        private static byte[] ConvertToRGB565(Bitmap bmp)
        {
            
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                                    ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] rgb565 = new byte[bmp.Width * bmp.Height * 2];

            unsafe
            {
                byte* ptr = (byte*)data.Scan0;
                for (int i = 0; i < bmp.Width * bmp.Height; i++)
                {
                    // Format24bppRgb stores each pixel as blue, green, red.
                    byte b = ptr[i * 3];
                    byte g = ptr[i * 3 + 1];
                    byte r = ptr[i * 3 + 2];

                    ushort rgb = (ushort)(((r & 0xF8) << 8) | ((g & 0xFC) << 3) | (b >> 3));

                    rgb565[i * 2] = (byte)(rgb & 0xFF);
                    rgb565[i * 2 + 1] = (byte)(rgb >> 8);
                }
            }
            bmp.UnlockBits(data);
            return rgb565;
        }
        /// <summary>
        /// Writes only a buffer of exactly 320*480*2 = 307200 bytes, and closes the port after
        /// every call.
        /// </summary>
        static void SendData(byte[] data)
        {
            if (!_serialPort.IsOpen)
                _serialPort.Open();
            _serialPort.DiscardOutBuffer();   // xóa dữ liệu TX chưa gửi
            _serialPort.DiscardInBuffer();    // xóa dữ liệu RX chưa đọc
            if (data.Length == 320 * 480 * 2)
            {
                _serialPort.Write(data, 0, data.Length);
            }
            _serialPort.Close();
        }
        public int Width = 320;
        public int Height = 480;
    }

}
