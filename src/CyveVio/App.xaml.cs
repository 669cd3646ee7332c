/*
 * Wires up application-wide behaviour at construction: outside a debugger, unhandled exceptions
 * are shown in a message box naming the innermost exception, and the saved font size is put into
 * the FontSize application resource. Command-line arguments are captured in OnStartup into a
 * static read-only collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using CyveVio.Primitives;
using CyveVio.Properties;

namespace CyveVio
{
  public partial class App
  {
    public App()
    {
      if (!Debugger.IsAttached)
      {
        AppDomain.CurrentDomain.UnhandledException += DisplayUnhandledException;
      }

      this.UpdateFontSize(Settings.Default.FontSize);
    }

    public static App Active { get { return (App)Application.Current; } }

    static readonly ReadOnlyCollection<string> EmptyArguments = new ReadOnlyCollection<string>(new string[0]);
    /// <summary>
    /// Holds the shared empty collection until OnStartup replaces it, so Arguments is never null
    /// before startup.
    /// </summary>
    static ReadOnlyCollection<string> arguments_ = EmptyArguments;
    public static ReadOnlyCollection<string> Arguments { get { return arguments_; } }

    public void UpdateFontSize(double fontSize)
    {
      this.Resources["FontSize"] = fontSize;
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      arguments_ = e.Args.ToReadOnlyCollection();
    }

    static void DisplayUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      var exception = (Exception)e.ExceptionObject;
      // Walks down to the innermost exception, so a wrapper reports its innermost cause's type and
      // message.
      while (exception.InnerException.HasValue())
      {
        exception = exception.InnerException;
      }

      var message = exception.GetType().FullName + ":" + Environment.NewLine + exception.Message;

      MessageBox.Show(message, "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
    }
  }
}
