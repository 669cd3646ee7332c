/*
 * Stores a window's state and bounds as a setting value and restores them through an attached
 * property. Setting SettingName on a Window creates a Monitor that applies the named setting when
 * the window initializes, records new state and bounds while it is closing, and saves all settings
 * once it has closed. The nested converter lets the settings system turn the value to and from
 * text, read as a state name, a space, then a Rect such as "Normal 120,120,768,576" or "Maximized
 * Empty".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using CyveVio.Primitives;
using CyveVio.Restricted;

namespace CyveVio.Properties
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: Suppression is OK here.")]
    [TypeConverter(typeof(WindowSettingsConverter))]
    public sealed class WindowSettings : IEquatable<WindowSettings>
    {
        /// <summary>
        /// The callback casts its target to Window and starts monitoring on each change; settings
        /// are applied only if this is set before the window raises Initialized.
        /// </summary>
        public static readonly DependencyProperty SettingNameProperty = DependencyProperty.RegisterAttached(
            "SettingName",
            typeof(string),
            typeof(WindowSettings),
            new PropertyMetadata(
                null,
                (d, e) =>
                {
                    var window = (Window)d;
                    var settingName = (string)e.NewValue;

                    Monitor.Window(window, settingName);
                }
            )
        );

        /// <summary>
        /// Converts only to and from string; ConvertTo ignores the destination type and culture and
        /// returns ToString.
        /// </summary>
        private sealed class WindowSettingsConverter : TypeConverter
        {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                return destinationType == typeof(string);
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string);
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                var windowSettings = (WindowSettings)value;

                return windowSettings.ToString();
            }

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                var source = (string)value;

                return Parse(source);
            }
        }

        public WindowSettings(WindowState windowState, Rect windowBounds)
        {
            WindowState = windowState;
            WindowBounds = windowBounds;
        }

        public WindowState WindowState { get; private set; }
        public Rect WindowBounds { get; private set; }

        public static string GetSettingName(Window element)
        {
            element.GuardParam("element").NotNull();

            return (string)element.GetValue(SettingNameProperty);
        }

        public static void SetSettingName(Window element, string value)
        {
            element.GuardParam("element").NotNull();

            element.SetValue(SettingNameProperty, value);
        }

        public bool Equals(WindowSettings other)
        {
            return !ReferenceEquals(other, null)
                && WindowState.Equals(other.WindowState)
                && WindowBounds.Equals(other.WindowBounds);
        }

        /// <summary>
        /// EqualityComparer handles nulls, so two null settings compare equal and a null never
        /// equals a non-null one.
        /// </summary>
        public static bool operator ==(WindowSettings left, WindowSettings right)
        {
            return EqualityComparer<WindowSettings>.Default.Equals(left, right);
        }

        public static bool operator !=(WindowSettings left, WindowSettings right)
        {
            return !EqualityComparer<WindowSettings>.Default.Equals(left, right);
        }

        public sealed override bool Equals(object obj)
        {
            return Equals(obj as WindowSettings);
        }

        public override int GetHashCode()
        {
            var result = WindowState.GetHashCode();
            // Multiplies the state hash by 33 before mixing in the bounds; for a Maximized state,
            // whose value is 2, that is 66 ^ bounds hash.
            result = ((result << 5) + result) ^ WindowBounds.GetHashCode();

            return result;
        }

        public override string ToString()
        {
            return Ex.With("{0} {1}", WindowState, WindowBounds);
        }

        /// <summary>
        /// Empty bounds leave position and size as they are, so "Maximized Empty" only maximizes
        /// the window.
        /// </summary>
        public void Apply(Window window)
        {
            var bounds = WindowBounds;
            if(!bounds.IsEmpty)
            {
                window.Left = bounds.Left;
                window.Top = bounds.Top;
                window.Width = bounds.Width;
                window.Height = bounds.Height;
            }
            window.WindowState = WindowState;
        }

        /// <summary>
        /// Splits at the first space only; an empty string yields Normal with empty bounds, and an
        /// unknown state name makes Enum.Parse throw.
        /// </summary>
        public static WindowSettings Parse(string source)
        {
            var parts = source.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

            var windowState = parts.Length > 0 ? (WindowState)Enum.Parse(typeof(WindowState), parts[0]) : WindowState.Normal;
            var windowBounds = parts.Length > 1 ? Rect.Parse(parts[1]) : Rect.Empty;

            return new WindowSettings(windowState, windowBounds);
        }

        private sealed class Monitor {
            private readonly Window window_;
            private readonly string settingName_;

            private Monitor(Window window, string settingName) {
                window_ = window;
                settingName_ = settingName;
            }

            private WindowSettings WindowSettings {
                get {
                    // The named setting must hold a WindowSettings, such as MainWindowSettings or
                    // OpenWindowSettings.
                    return (WindowSettings)Settings.Default[settingName_];
                }
                set {
                    Settings.Default[settingName_] = value;
                }
            }

            public override string ToString() {
                return Ex.With("Monitoring {0} ({1})", settingName_, WindowSettings);
            }

            public static void Window(Window window, string settingName) {
                var monitor = new Monitor(window, settingName);
                window.Initialized += monitor.WindowInitialized;
                window.Closing += monitor.WindowClosing;
                window.Closed += monitor.WindowClosed;
            }

            private void WindowInitialized(object sender, EventArgs e) {
                WindowSettings.Apply(window_);
            }

            private void WindowClosing(object sender, EventArgs e) {
                // A minimized window is kept as Normal, so it does not reopen minimized.
                var windowState = window_.WindowState == WindowState.Minimized ? WindowState.Normal : window_.WindowState;
                // RestoreBounds gives the normal-size bounds even when the window is maximized, so
                // it reopens maximized and later restores to that size.
                var windowBounds = window_.RestoreBounds;

                WindowSettings = new WindowSettings(windowState, windowBounds);
            }

            private void WindowClosed(object sender, EventArgs e) {
                // Saves every user setting in Settings.Default, not only this window's.
                Settings.Default.Save();
            }
        }
    }
}
