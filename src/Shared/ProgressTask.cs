/*
 * On sets a wait cursor on the given window and an indeterminate taskbar state on the
 * application's main window, and Off restores the arrow cursor and a normal state; each call
 * assigns a new TaskbarItemInfo.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace ViewDesktop.Shared
{
    public class ProgressTask
    {

        public static void On(Window w)
        {
            w.Cursor = Cursors.Wait;
            Application.Current.MainWindow.TaskbarItemInfo = new TaskbarItemInfo { ProgressState = TaskbarItemProgressState.Indeterminate };
        }

        public static void Off(Window w)
        {
            w.Cursor = Cursors.Arrow;
            Application.Current.MainWindow.TaskbarItemInfo = new TaskbarItemInfo { ProgressState = TaskbarItemProgressState.Normal };
        }
    }
}
