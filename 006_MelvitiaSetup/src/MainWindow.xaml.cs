/*
 * Main window of the setup wizard. It binds to a MainWindowVM that receives the window itself,
 * cancels every close request until IsClosingAllowed is set, and on load removes the system menu
 * from the title bar.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Melvitia.Setup
{
    public partial class MainWindow : Window
    {
        public bool IsClosingAllowed = false;
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public MainWindow()
        {
            // DataContext is set before InitializeComponent so the bindings find the view model
            // when the markup loads.
            DataContext = new VM.MainWindowVM(this);

            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !this.IsClosingAllowed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Clearing the WS_SYSMENU bit (style & ~0x80000) removes the system menu and the
            // title-bar close button; a close request made any other way still meets
            // Window_Closing.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
