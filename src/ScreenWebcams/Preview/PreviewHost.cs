/*
 * Embeds a native, disabled Win32 BUTTON child window in a WPF layout and labels it from the Text
 * dependency property. BuildWindowCore creates the window and applies the current Text. Later
 * changes to Text reach the window through OnTextChanged. On teardown, DestroyWindowCore destroys
 * the window and then deselects the webcam in the SDK layout context chosen by block, putting the
 * previously active context back afterwards. Dispose posts WM_CLOSE to the window and clears the
 * stored handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows;

namespace ScreenWebcams.Preview
{
    public class PreviewHost : System.Windows.Interop.HwndHost
    {
        /// <summary>
        /// Layout-context index passed to ScnLib_SetLayoutContext on teardown, so it picks which
        /// context's webcam gets deselected.
        /// </summary>
        public int block = 0;
        public int position = 0;
        public int marginX = 0;
        public int marginY = 0;
        /// <summary>
        /// Handle of the created child window: zero until BuildWindowCore runs and zero again after
        /// Dispose.
        /// </summary>
        protected IntPtr hwndBox;
        private const uint WM_CLOSE = 0x10;
        private const int WS_CHILD = 0x40000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_DISABLED = 0x08000000;
        private const int BS_PUSHBUTTON = 0x00000000;
        private const int BS_FLAT = 0x8000;
        private const int BS_MULTILINE = 0x2000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr CreateWindowEx(
            int dwExStyle,
            string lpClassName,
            string lpWindowName,
            int dwStyle,
            int x, int y,
            int nWidth, int nHeight,
            IntPtr hWndParent,
            IntPtr hMenu,
            IntPtr hInstance,
            IntPtr lpParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hWnd);
       
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetWindowText(IntPtr hWnd, string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        protected override System.Runtime.InteropServices.HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            // WS_CHILD with the parent handle supplied by WPF embeds the button in the host's
            // area, and WS_DISABLED keeps it from taking input. 150x112 is only the initial size,
            // and the hMenu value of 1 acts as the child control ID.
            hwndBox = CreateWindowEx(0, "BUTTON", "",
                                WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS | WS_DISABLED,
                                0, 0, 150, 112,
                                hwndParent.Handle,
                               (IntPtr)1, IntPtr.Zero, IntPtr.Zero);

            // Text may have been set before the window existed, when there was no handle to
            // update, so the current value is applied here.
            SetWindowText(hwndBox, this.Text);

            return new System.Runtime.InteropServices.HandleRef(this, hwndBox);
        }

        protected override void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
            // The call returns the context that was active before, which is restored two lines
            // below. This confines the webcam deselection to this block without leaving the SDK
            // switched to it.
            int previousContext = GalvaDor.SDK.ScnLib_SetLayoutContext(block);
            GalvaDor.SDK.ScnLib_SelectWebcamDevice(-1);//Stop
            GalvaDor.SDK.ScnLib_SetLayoutContext(previousContext);
        }

        protected override void Dispose(bool disposing)
        {
            // The guard plus zeroing means a repeated Dispose posts nothing. Posting rather than
            // sending queues the close for the window's thread instead of running it inside
            // Dispose.
            if (hwndBox != IntPtr.Zero)
            {
                PostMessage(hwndBox, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                hwndBox = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Registered with a null default and a change callback, so assignments from code or
        /// bindings are pushed to the native window.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(PreviewHost), new PropertyMetadata(null, OnTextChanged));

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PreviewHost host = d as PreviewHost;
            if (host == null)
                return;
            // host.Handle is the window returned from BuildWindowCore, so a Text change after
            // creation relabels the native button directly.
            SetWindowText(host.Handle, e.NewValue as string);
        }
    }
}
