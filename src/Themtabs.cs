/*
 * Three tab choices as an internal enum, valued 0 to 2 in order.
 */
using medicine.Dialog;

using System.Text.Json;

namespace medicine
{
    internal enum themtabs
    {
        tabBanHang,
        tabTraHang,
        tabTraTienHang,
    }
}
