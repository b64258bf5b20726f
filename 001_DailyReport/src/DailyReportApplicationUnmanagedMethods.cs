/*
 * Win32 message constants and the SendMessage import that the forms use to drag their borderless
 * windows.
 */
using System;
using System.Runtime.InteropServices;

namespace DailyReportApplication
{
    public class DailyReportApplicationUnmanagedMethods
    {
        internal const int WM_NCLBUTTONDOWN = 0xA1;
        internal const int WM_LBUTTONDOWN = 0x0201;
        internal const int HTCAPTION = 0x0002;
        
        [DllImport("User32.dll")]
        internal static extern int SendMessage
        (IntPtr hWnd, int Msg, int wParam, int lParam);

        internal static IntPtr MakeLParam(int LoWord, int HiWord)
        {
            // Packs two 16-bit words into one value: MakeLParam(10, 20) gives (20 << 16) | 10 =
            // 1310730. The low word is masked to 16 bits first.
            return (IntPtr)((HiWord << 16) | (LoWord & 0xffff));
        }
    }
}
