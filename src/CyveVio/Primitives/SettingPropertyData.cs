/*
 * Wraps one SettingsPropertyValue so it can be edited as text. Setting SerializedValue converts
 * the text with the property type's TypeConverter, requires settings whose name ends in "Path" to
 * name an existing file, and only then writes the text and converted value to the setting. A
 * failure restores the previous text and rethrows. Value and IsDirty compare against the value
 * captured at construction, and each change raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

using CyveVio.Restricted;

namespace CyveVio.Primitives {
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "*", Justification = "Reviewed: automation properties have no part for the private backing field.")]
    public sealed partial class SettingPropertyData : INotifyPropertyChanged {
        /// <summary>
        /// Set only in InitializeInstance, so IsDirty always measures against the value this object
        /// started with.
        /// </summary>
        private object originalValue_;
        private TypeConverter converter_;
        private string serializedValue_;

        private void InitializeInstance() {
            originalValue_ = Setting.PropertyValue;
            converter_ = TypeDescriptor.GetConverter(PropertyType);

            // The constructor has already stored this same text in serializedValue_, so the setter
            // sees no change and skips conversion and the file check.
            SerializedValue = (string)Setting.SerializedValue;
        }

        public string Name {
            get { return Setting.Name; }
        }

        public Type PropertyType {
            get { return Setting.Property.PropertyType;  }
        }

        public object Value {
            get { return Setting.PropertyValue; }
            private set {
                Setting.PropertyValue = value;
                OnPropertyChanged("Value");

                IsDirty = !Equals(value, originalValue_);
            }
        }

        public bool IsDirty {
            // Recomputed on each read rather than taken from Setting.IsDirty, which the private
            // setter only writes.
            get { return !Equals(Value, originalValue_); }
            private set {
                Setting.IsDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed: Assertion is correct.")]
        private void SerializedValueChanged(string oldValue) {
            var serializedValue = SerializedValue;
            // The text reaches the setting only once it converts and passes the file check; if
            // either throws, the setter puts the old text back.
            var newValue = converter_.ConvertFromInvariantString(serializedValue);

            var value = newValue as string;
            // Applies only when the converted value is a string; other types skip the file check.
            if(value.HasValue() && Name.EndsWith("Path") && !File.Exists(value)) {
                if(value.StartsWith("\"") || value.EndsWith("\"")) {
                    // Re-enters the setter with the quotes trimmed, which converts and checks
                    // again; if that throws, each level restores its own previous text, so the
                    // quoted input is not kept.
                    SerializedValue = value.TrimStart('"').TrimEnd('"');
                    return;
                }
                else {
                    throw new FileNotFoundException("Could not find the specified file.", value);
                }
            }

            // Reached only after conversion and any file check pass, so the setting never holds
            // text that failed.
            Setting.SerializedValue = serializedValue;
            Value = newValue;
        }

        private static string GetOriginalSerializedValue(SettingsPropertyValue setting) {
            return (string)setting.SerializedValue;
        }

        public SettingPropertyData(SettingsPropertyValue setting) {
            Setting = setting;
            serializedValue_ = GetOriginalSerializedValue(setting);

            InitializeInstance();
        }

        public SettingsPropertyValue Setting {
            get; private set;
        }

        public string SerializedValue {
            get {
                return serializedValue_;
            }
            set {
                if(!EqualityComparer<string>.Default.Equals(serializedValue_, value)) {
                    var oldValue = serializedValue_;
                    serializedValue_ = value;
                    // Runs before PropertyChanged, so if it throws, no notification is raised and
                    // the old text is kept.
                    try {
                        SerializedValueChanged(oldValue);
                    }
                    catch {
                        serializedValue_ = oldValue;
                        throw;
                    }
                    OnPropertyChanged(SerializedValuePropertyName);
                }
            }
        }

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Raises the <see cref="PropertyChanged" /> event.</summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> that contains the event data.</param>
        private void OnPropertyChanged(PropertyChangedEventArgs e) {
            e.GuardParam("e").NotNull();

            var handler = PropertyChanged;
            if(!ReferenceEquals(handler, null)) {
                handler(this, e);
            }
        }

        private void OnPropertyChanged(string propertyName) {
            var eventArgs = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(eventArgs);
        }
    }
}
