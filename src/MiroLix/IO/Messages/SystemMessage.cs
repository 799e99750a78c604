/*
 * Sends a window message through user32's SendMessage and gives back its result as an int. It
 * falls back to 0 wherever the native call can't run.
 */
using System;
using System.Runtime.InteropServices;

namespace MiroLix.IO.Messages
{
    /// <summary>
    /// ウィンドウメッセージを送ります（Windows のみ。Mono では何もしません）
    /// </summary>
    public static class SystemMessage
    {
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <returns>ウィンドウの戻り値。user32 が無ければ 0</returns>
        public static int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            // Mono is detected by its runtime type being present; there the native call is skipped
            // entirely.
            if (Type.GetType("Mono.Runtime") != null)
            {
                return 0;
            }
            try
            {
                // The int arguments are widened to IntPtr for the native signature, and the
                // pointer-sized result is cast back to int.
                return (int)NativeSendMessage(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);
            }
            catch (DllNotFoundException)
            {
                // A missing library or export gives 0, the same as the Mono case, so a real reply
                // of 0 looks the same.
                return 0;
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }
    }
}
