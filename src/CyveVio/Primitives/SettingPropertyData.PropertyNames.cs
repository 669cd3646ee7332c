/*
 * Defines the name string the SerializedValue setter passes to PropertyChanged when the text
 * changes.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

using CyveVio.Restricted;

namespace CyveVio.Primitives {
    public sealed partial class SettingPropertyData : INotifyPropertyChanged {
        public const string SerializedValuePropertyName = "SerializedValue";
    }
}
