using System;
using System.Runtime.InteropServices;

namespace Solvenex
{
    /// <summary>
    /// Switches the Windows input method (IME) of the game window on or off, so key presses reach
    /// the game instead of a composition window. Other systems have no IME to switch.
    /// </summary>
    public static class Win32Help
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("imm32.dll")]
        private static extern IntPtr ImmGetContext(IntPtr hWnd);

        [DllImport("imm32.dll")]
        private static extern IntPtr ImmAssociateContext(IntPtr hWnd, IntPtr hIMC);

        [DllImport("imm32.dll")]
        private static extern bool ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);

        [DllImport("imm32.dll")]
        private static extern IntPtr ImmCreateContext();

        public static void SetImeEnable(bool enable)
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }
            IntPtr hWnd = GetActiveWindow();
            if (hWnd == IntPtr.Zero)
            {
                return;
            }
            if (enable)
            {
                ImmAssociateContext(hWnd, ImmCreateContext());
            }
            else
            {
                IntPtr hIMC = ImmGetContext(hWnd);
                ImmAssociateContext(hWnd, IntPtr.Zero);
                if (hIMC != IntPtr.Zero)
                {
                    ImmReleaseContext(hWnd, hIMC);
                }
            }
        }
    }
}
