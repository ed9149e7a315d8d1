namespace medicine.MVVM.Model
{
    /// <summary>
    /// khongdung is 0, so an unset value means no QR display.
    /// </summary>
    public enum SelectShowQr
    {
        khongdung,

        /// <summary>
        /// củ bên tv
        /// </summary>
        monitor7inch,

        /// <summary>
        /// bên aio
        /// </summary>
        typec35,

        /// <summary>
        /// to hơn typec hiển thị tít phía dưới.
        /// </summary>
        comipsv2,

        /// <summary>
        /// chưa dò màn hình
        /// </summary>
        init
    }
}
