// Stand-in for the Ookii.Dialogs library (Ookii.Dialogs.Wpf.VistaFolderBrowserDialog), which no
// registry serves here. It has only what WpsGo's ListFileWindow calls, over the folder picker
// that WinForms already has (FolderBrowserDialog), owned by the WPF window that opens it.
using System;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        /// <summary>
        /// The WinForms picker shows the description inside the dialog, not as its title; it is
        /// shown there either way.
        /// </summary>
        public bool UseDescriptionForTitle { get; set; }
        public bool ShowNewFolderButton { get; set; } = true;
        public string Description { get; set; } = string.Empty;
        public string SelectedPath { get; set; } = string.Empty;

        /// <summary>
        /// True when a folder was chosen, which SelectedPath then holds.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new Forms.FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                dialog.SelectedPath = SelectedPath;
                IntPtr handle = owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle;
                if (dialog.ShowDialog(new OwnerWindow(handle)) != Forms.DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        private class OwnerWindow : Forms.IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
