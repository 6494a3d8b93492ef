/*
 * A modal window shows an installing or repairing status, then runs the caller's Process on a
 * BackgroundWorker started when the window loads. The worker starts the process, waits for it to
 * exit and reports true, or false if the process is null or throws. The completion handler sets
 * DialogResult to that value, which closes a window opened with ShowDialog, and Alt+F4 is
 * swallowed meanwhile.
 */
using lansatix.Class;
using lansatix.Lang;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lansatix
{
  /// <summary>
  /// Interaction logic for InstallTTS.xaml
  /// </summary>
  public partial class InstallTTS : Window
  {
    public  enum InstallType
    {
      Install,
      Repair
    }
    /// <summary>
    /// Status texts come from the application-wide "BProperty" resource; FindResource throws if it
    /// is absent.
    /// </summary>
    private BindingProperty g_BProperty = (BindingProperty)System.Windows.Application.Current.FindResource("BProperty");
    private Process g_Process;
    public InstallTTS(InstallType type, Process action)
    {
      InitializeComponent();
      g_Process = action;
      SetText(type);
    }
    
    private void SetText(InstallType type)
    {
      // Any value other than Install, here Repair, shows the repairing text.
      if(type == InstallType.Install)
      {
        TB_Install.Text = g_BProperty.Installing_Status;
      }
      else
      {
        TB_Install.Text = g_BProperty.Repairing_Status;
      }
    }

    BackgroundWorker g_bkInstall = new BackgroundWorker();

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      g_bkInstall.DoWork += G_bkInstall_DoWork;
      g_bkInstall.RunWorkerCompleted += G_bkInstall_RunWorkerCompleted;
      g_bkInstall.RunWorkerAsync();

    }

    private void G_bkInstall_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // DoWork sets Result on each of its paths, so the cast gets a bool.
      bool result = (bool)e.Result;

      if(result)
      {
        this.DialogResult = true;
      }
      else
      {
        this.DialogResult = false;
      }
    }

    private void G_bkInstall_DoWork(object sender, DoWorkEventArgs e)
    {
      DebugWriter.WriteLog3("InstallTTS...");

      if(g_Process == null)
      {
        DebugWriter.WriteLog3("InstallTTS...Process is null");
        e.Result = false;
        return;
      }

      DebugWriter.WriteLog3("InstallTTS...Process start");
      try
      {
        g_Process.Start();
        // This blocks the worker thread, not the UI, and the exit code is not read, so any exit
        // counts as success.
        g_Process.WaitForExit();
        g_Process.Close();

        DebugWriter.WriteLog3("InstallTTS...Process success");
        e.Result = true;
      }
      catch(System.Exception error)
      {
        DebugWriter.WriteLog3(error.Message);
        g_Process.Close();

        DebugWriter.WriteLog3("InstallTTS...Process failed");
        e.Result = false;
      }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      // Alt+F4 arrives as a system key, so SystemKey is tested rather than Key.
      if(Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
      {
        e.Handled = true;
      }
    }
  }
}
