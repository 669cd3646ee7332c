/*
 * Generates a read-write property whose setter acts only when the new value differs from the
 * stored field under the default equality comparer. It emits three partial hooks for the generated
 * code: a coerce hook that can rewrite the incoming value, a changing hook that sees the new
 * value, and a changed hook that sees the old one. It serves as a target for both
 * PropertyNameConstants and NotifyPropertyChangedInterface. When the interface implementer
 * registers a condition in its Prepare step, the setter also raises OnPropertyChanged, passing the
 * generated name constant.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    public class MutableProperty<T> : Property<T>, PropertyNameConstants.ITarget, NotifyPropertyChangedInterface.ITarget
    {
        internal const string DescriptionFormat = "Gets or sets {0}.";

        /// <summary>
        /// Holds one symbol for each NotifyPropertyChangedInterface that prepared this property,
        /// duplicates included; while the list is empty, no OnPropertyChanged call is written.
        /// </summary>
        private readonly List<CompilationSymbol> conditionalINotifyPropertyChanged_ = new List<CompilationSymbol>();

        public Accessibility SetterAccessibility { get; set; }

        public MutableProperty(PartialType parent, string name, string description)
            : base(parent, name, description)
        {
            // The setter written below names EqualityComparer<T> without a namespace, so its
            // namespace has to be registered with the parent's type repository.
            Parent.TypeRepository.AddNamespace(typeof(System.Collections.Generic.EqualityComparer<>));
        }

        public MutableProperty<T> SetSetterAccessibility(Accessibility setterAccessibility)
        {
            SetterAccessibility = setterAccessibility;
            return this;
        }

        private void WriteAssignmentBody(ICodeWriter writer)
        {
            writer.WriteLine("if (!EqualityComparer<{0}>.Default.Equals(this.{1}, value))", TypeName, FieldName);
            using (Enclose.Braces(writer))
            {
                // The order matters: the changing hook runs before the field is overwritten, and
                // oldValue is captured first so that the changed hook still receives the previous
                // value.
                writer.WriteLine("this.{0}(value);", ChangingAction);
                writer.WriteLine("{0} oldValue = this.{1};", FieldTypeName, FieldName);
                writer.WriteLine("this.{0} = value;", FieldName);
                writer.Write("this.{0}(oldValue);", ChangedAction);

                if (ImplementINotifyPropertyChanged)
                {
                    // An unconditional implementer makes the call unconditional; otherwise the call
                    // is wrapped in an #if over the OR of their symbols, e.g. "#if A || B".
                    IEnumerable<string> symbols = conditionalINotifyPropertyChanged_.Where(c => !c.IsUnconditional).Select(c => c.ConditionalSymbol);
                    string condition = Util.Join(symbols, " || ");

                    // Any unconditional implementer overrides the symbols. With conditions {A,
                    // unconditional}, condition becomes "A" but hasCondition is false, so the call
                    // is written without an #if.
                    bool hasCondition = !string.IsNullOrEmpty(condition) && !conditionalINotifyPropertyChanged_.Any(c => c.IsUnconditional);
                    string onPropertyChanged = string.Format("this.OnPropertyChanged({0}{1});", AccessorName, PropertyNameConstants.PropertyNameSuffix);

                    if (hasCondition)
                    {
                        writer.WriteLineUnindented("#if {0}", condition);
                        writer.Write(onPropertyChanged);
                        writer.WriteLineUnindented("#endif");
                    }
                    else
                    {
                        writer.WriteLine();
                        writer.WriteLine(onPropertyChanged);
                    }
                }
                else
                {
                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// Each default value becomes its own field initializer, kept under the compilation symbol
        /// it was registered with.
        /// </summary>
        protected override IEnumerable<InitializationMember> Initializers
        {
            get
            {
                foreach (var defaultValue in DefaultValues)
                {
                    CompilationSymbol symbol = defaultValue.Key;
                    string value = defaultValue.Value;

                    yield return new InitializationMember(FieldName, value) { Condition = symbol };
                }
            }
        }

        protected override AccessorMember Accessor
        {
            get
            {
                // This compares the enum values by their order. When the setter ranks above the
                // property, the accessor name gets its own modifier, with a trailing space so it
                // can prefix the name, and the summary drops "or sets".
                bool isExtraAccessible = SetterAccessibility > Accessibility;
                string declaredAccessibility = isExtraAccessible ? AccessorImplementer<T>.GetAccessibilityValue(SetterAccessibility) + ' ' : "";

                // The three hooks are emitted as helper partial methods. They carry the
                // unused-partial-parameter suppression because generated code may leave them
                // without a body.
                MethodMember coerceAction = new MethodMember(CoerceAction, "void")
                {
                    Parameters = { new ParameterMember("value", "ref " + FieldTypeName) },
                    Attributes = { AttributeMember.SuppressUnusedPartialParameters }
                };

                MethodMember observerAction = new MethodMember(ChangingAction, "void")
                {
                    Parameters = { new ParameterMember("newValue", FieldTypeName) },
                    Attributes = { AttributeMember.SuppressUnusedPartialParameters }
                };

                MethodMember changeAction = new MethodMember(ChangedAction, "void")
                {
                    Parameters = { new ParameterMember("oldValue", FieldTypeName) },
                    Attributes = { AttributeMember.SuppressUnusedPartialParameters }
                };

                var updateAccessor = CreateAccessorBlock(declaredAccessibility + UpdateAccessorName, WriteAssignmentBody);
                // PreContent lets the coerce hook rewrite value by ref before the equality check
                // in WriteAssignmentBody compares it with the field.
                updateAccessor.PreContent = writer => writer.WriteLine("this.{0}(ref value);", CoerceAction);
                // The property's guards are rebound to "value", the name of the setter's implicit
                // parameter.
                updateAccessor.AddGuards(Guard.ChangeValueName(Guards, "value"));

                return new AccessorMember(AccessorName, TypeName)
                {
                    Doc = CreateDoc().AddSummary(isExtraAccessible ? "Gets {0}." : DescriptionFormat, Description),
                    Modifiers = AccessorModifiers,
                    ObserveMember = CreateAccessorBlock(ObserveAccessorName, $"return this.{FieldName};"),
                    UpdateMember = updateAccessor,
                    Helpers = { coerceAction, observerAction, changeAction }
                };
            }
        }

        /// <summary>
        /// Always true, so each mutable property gets a "&lt;Name&gt;PropertyName" constant. That
        /// constant is what the OnPropertyChanged call in the setter refers to.
        /// </summary>
        bool PropertyNameConstants.ITarget.ShouldCreateConstant => true;

        string PropertyNameConstants.ITarget.PropertyName => AccessorName;
        string PropertyNameConstants.ITarget.Accessibility => AccessorImplementer<T>.GetAccessibilityValue(Accessibility);

        /// <summary>
        /// This property does not need to do anything when PropertyNameConstants prepares it.
        /// </summary>
        void PropertyNameConstants.ITarget.Prepare(PropertyNameConstants implementer)
        {
        }

        private bool ImplementINotifyPropertyChanged => conditionalINotifyPropertyChanged_.Any();

        bool NotifyPropertyChangedInterface.ITarget.ShouldNotify => true;

        void NotifyPropertyChangedInterface.ITarget.Prepare(NotifyPropertyChangedInterface implementer)
        {
            // The implementer's Condition is recorded so that WriteAssignmentBody can decide
            // whether the notification call needs an #if.
            conditionalINotifyPropertyChanged_.Add(implementer.Condition);
        }
    }
}
