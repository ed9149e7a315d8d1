// Stand-in for SimHub.BitmapDisplay.Core's AX206 service (a USB picture-frame screen), which no
// registry serves. Only the members MVVM/Model/BanThuocModel.cs, MVVM/ViewModel/BanThuocViewModel.cs
// and MVVM/ViewModel/TraThuocViewModel.cs use. No device is ever found: ConnectToScreen answers
// with an empty ModelName, so the program goes on to its other displays.
namespace SimHub.BitmapDisplay.Core
{
    public class ConnectRequest
    {
    }

    // What ConnectToScreen found; an empty ModelName means no screen answered.
    public class ConnectResult
    {
        public string ModelName { get; set; } = "";
    }

    public class AX206Service
    {
        // The screen size the callers scale pictures to (CusImg.imageToBytea needs 320 x 480).
        public int DisplayWidth { get; } = 320;

        public int DisplayHeight { get; } = 480;

        // Whether a picture (a QR code awaiting payment) is on the screen; with no screen, never
        // unless a caller sets it.
        public bool showimage { get; set; }

        public ConnectResult ConnectToScreen(ConnectRequest request)
        {
            return new ConnectResult();
        }

        // With no screen connected there is nothing to clear or draw on.
        public void WhiteScreen()
        {
        }

        public void SetScreen(byte[] data)
        {
        }
    }
}
