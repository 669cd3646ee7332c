/*
 * Generates C# source that makes a partial type freezable, following the pattern of WPF's
 * Freezable. For .NET builds it adds a CreateInstanceCore override. For Silverlight builds it
 * either declares a full IFreezable implementation or, when DeclareMembers is false, only
 * overrides FreezeProperties. InterfaceMembers builds the member groups, and each member writes
 * its generated text through BlockMember writers. ITarget members supply the property names, and
 * the generated FreezeProperties calls SafeFreeze on each of them. The generated Freeze runs
 * OnFreeze, freezes the properties, drops the SubpropertyChanged handlers and then sets the frozen
 * flag, and the generated event accessors ignore subscriptions once the object is frozen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using Fennelin.Primitives;
using Fennelin.Primitives.Members;


namespace Fennelin.Primitives.Implementers
{
    /// <summary>
    /// Implements the IFreezable interface that helps with declaring classes that behave
    /// like Silverlight's Freezable pattern.
    /// </summary>
    public sealed class FreezableImplementer : InterfaceImplementer<Freezable>
    {
        /// <summary>
        /// The name of the IFreezable interface.
        /// </summary>
        public const string FreezableInterfaceName = "IFreezable";


        /// <summary>
        /// The name of a helper method.
        /// </summary>
        public const string SafeFreezeHelperName = "SafeFreeze";


        /// <summary>
        /// The name of the OnFreeze method.
        /// </summary>
        public const string OnFreezeName = "OnFreeze";


        /// <summary>
        /// The name of the FreezeProperties method.
        /// </summary>
        public const string FreezePropertiesName = "FreezeProperties";


        /// <summary>
        /// The name of the SubpropertyChanged event.
        /// </summary>
        const string SubpropertyChangedEventName = "SubpropertyChanged";


        /// <summary>
        /// An attribute implying the method's body is deliberately left empty.
        /// </summary>
        static readonly AttributeMember EmptyFreezePropertiesBodyAttribute = AttributeMember.SuppressMessage(
            "Microsoft.Performance",
            "CA1822:MarkMembersAsStatic",
            "Implemented as part of SL Freezable pattern."
        );


        /// <summary>
        /// An attribute implying the event uses the On_ pattern.
        /// </summary>
        static readonly AttributeMember OnEventAttribute = AttributeMember.SuppressMessage(
            "Microsoft.Design",
            "CA1030:UseEventsWhereAppropriate",
            "Supports the SubpropertyChanged event."
        );


        /// <summary>
        /// Gets or sets whether to declare the members.
        /// If false, only overrides FreezeProperties.
        /// </summary>
        public bool DeclareMembers { get; set; }


        /// <summary>
        /// Gets whether this implementer can be grouped.
        /// </summary>
        protected override bool CreateGroup
        {
            // Always false, so this implementer reports that it cannot be grouped.
            get
            {
                return false;
            }
        }


        protected override IEnumerable<InheritanceMember> ImplementedInterfaces
        {
            get
            {
                // When DeclareMembers is false nothing is yielded, so the type lists no IFreezable
                // inheritance of its own and FreezeProperties is emitted as an override. When it
                // is true, the inheritance is conditioned on the Silverlight compilation symbol.
                if (DeclareMembers)
                {
                    yield return new InheritanceMember(
                        FreezableInterfaceName,
                        Extensions.Freezable
                    )
                    {
                        Condition = CompilationSymbol.Silverlight
                    };
                }
            }
        }


        protected override IEnumerable<Member> InterfaceMembers
        {
            get
            {
                // Gathers, from the ITarget targets through their Freezable flag and PropertyName,
                // the property names that the generated FreezeProperties will call SafeFreeze on.
                var freezableProperties = GetTargetData<ITarget, string>(
                    t => t.Freezable,
                    t => t.PropertyName
                );

                // Every member added to this group compiles only under Silverlight, while the .NET
                // build relies on the real Freezable base class instead.
                var ifreezableMembers = new MemberGroup("IFreezable Members")
                {
                    Condition = CompilationSymbol.Silverlight // Silverlight only.
                };

                // Abstract parents get no CreateInstanceCore, because its generated body is
                // "return new T();", which cannot compile for an abstract type.
                if (!Parent.Type.IsAbstract)
                {
                    // Freezable.CreateInstanceCore
                    MethodMember createInstanceMethod = CreateCreateInstanceCoreMethod();

                    // Mix-in for .NET 3.5.
                    yield return new MemberGroup("Freezable Members")
                    {
                        Condition = CompilationSymbol.NotSilverlight, // Not Silverlight.
                        Members =
                        {
                            createInstanceMethod
                        }
                    };
                }

                if (DeclareMembers)
                {
                    // The backing field names are fixed strings passed into each builder, so the
                    // generated property, Freeze, event accessors and raiser all refer to the same
                    // two fields.
                    string isFrozenFieldName = "_privateBackingFieldForProperty_IsFrozen";
                    // Type names are resolved through the parent's TypeRepository rather than
                    // written literally.
                    string isFrozenType = Parent.TypeRepository.GetTypeName(typeof(bool));
                    string subpropertyChangedFieldName = "_privateBackingFieldForEvent_SubpropertyChanged";
                    string subpropertyChangedType = Parent.TypeRepository.GetTypeName(typeof(EventHandler));

                    ifreezableMembers.Members.Add(new FieldMember(
                        isFrozenFieldName,
                        isFrozenType
                    ));
                    ifreezableMembers.Members.Add(CreateIsFrozenProperty(isFrozenFieldName)); // Required by IFreezable.
                    ifreezableMembers.Members.Add(CreateFreezeMethod(
                        isFrozenFieldName,
                        subpropertyChangedFieldName
                    )); // Required by IFreezable.
                    ifreezableMembers.Members.Add(CreateOnFreezeMethod());
                    // DeclareMembers is true here, so FreezeProperties is declared rather than
                    // overridden: private on a sealed parent, protected virtual otherwise.
                    ifreezableMembers.Members.Add(CreateFreezePropertiesMethod(DeclareMembers, freezableProperties));
                    ifreezableMembers.Members.Add(new FieldMember(
                        subpropertyChangedFieldName,
                        subpropertyChangedType
                    ));
                    ifreezableMembers.Members.Add(CreateSubpropertyChangedEvent(
                        subpropertyChangedFieldName,
                        subpropertyChangedType
                    ));
                    ifreezableMembers.Members.Add(CreateOnSubpropertyChangedMethod(
                        subpropertyChangedFieldName,
                        subpropertyChangedType
                    ));
                }
                else
                {
                    // Only FreezeProperties is emitted, as a protected override whose body first
                    // calls base.FreezeProperties().
                    ifreezableMembers.Members.Add(CreateFreezePropertiesMethod(DeclareMembers, freezableProperties));
                }

                yield return ifreezableMembers;

            }
        }


        /// <summary>
        /// Initializes a new <see cref="FreezableImplementer" /> instance.
        /// </summary>
        /// <param name="parent">The type to implement IFreezable in.</param>
        public FreezableImplementer(PartialType parent)
            : base(parent)
        {
        }


        /// <summary>
        /// Prepares the members to be implemented.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            // Hands this implementer to every ITarget so each can prepare itself before any
            // members are generated.
            PrepareTargets<ITarget>(t => t.Prepare(this));
        }


        /// <summary>
        /// Gets the exceptions documentation for a member.
        /// </summary>
        /// <param name="member">The member to generate documentation for.</param>
        /// <returns>The documentation xml.</returns>
        static IEnumerable<XElement> GetMemberDoc(MemberInfo member)
        {
            // Reads the XML documentation of a reflected Freezable member and keeps only its
            // exception elements, so generated members repeat the exceptions documented on the WPF
            // originals.
            XElement docs = XmlDocumentation.GetDocMember(member);

            return XmlDocumentation.FilterElements(
                docs,
                "exception"
            );
        }


        #region Freezable generation code.

        MethodMember CreateCreateInstanceCoreMethod()
        {
            Doc doc = CreateDoc();
            doc.InheritFrom = "System.Windows.Freezable.CreateInstanceCore";

            // For a parent type named Foo, the body written is "return new Foo();", which requires
            // a parameterless constructor the type can call.
            BlockMember body = new BlockMember(
                "CreateInstanceCore",
                w => w.WriteLine(
                    "return new {0}();",
                    Parent.TypeName
                )
            );

            return new MethodMember(
                "CreateInstanceCore",
                "Freezable",
                body
            )
            {
                Modifiers = "protected override",
                Doc = doc
            };
        }


        AccessorMember CreateIsFrozenProperty(string fieldName)
        {
            // The name and type are taken by reflection from Freezable.IsFrozen, giving a bool
            // property named IsFrozen with only a getter over the backing field, so only the
            // generated Freeze can set it.
            PropertyInfo isFrozen = typeof(Freezable).GetProperty("IsFrozen");
            string propertyName = isFrozen.Name;
            string propertyTypeName = Parent.TypeRepository.GetTypeName(isFrozen.PropertyType);

            return new AccessorMember(
                propertyName,
                propertyTypeName
            )
            {
                ObserveMember = new BlockMember(
                    "get",
                    string.Format("return this.{0};", fieldName)
                )
                {
                    WriteName = true
                },
                Doc = CreateDoc()
                    .AddDocElements(GetMemberDoc(isFrozen))
            };
        }


        MethodMember CreateFreezeMethod(string isFrozenFieldName, string subpropertyChangedFieldName)
        {
            // Type.EmptyTypes selects the parameterless Freeze overload; its name and return type
            // shape the generated method.
            MethodInfo freeze = typeof(Freezable).GetMethod("Freeze", Type.EmptyTypes);
            string methodName = freeze.Name;
            string returnTypeName = Parent.TypeRepository.GetTypeName(freeze.ReturnType);

            BlockMember body = new BlockMember(
                methodName,
                w =>
                {
                    // The guard makes repeated Freeze calls no-ops. Inside it the flag is written
                    // last, so OnFreeze and FreezeProperties still run while IsFrozen reads false,
                    // and the handler field is cleared before the flag is set.
                    w.WriteLine("if (!this.IsFrozen)");
                    using (Enclose.Braces(w))
                    {
                        w.WriteLine("this.{0}();", OnFreezeName);
                        w.WriteLine("this.{0}();", FreezePropertiesName);
                        w.WriteLine("this.{0} = null;", subpropertyChangedFieldName);
                        w.WriteLine("this.{0} = true;", isFrozenFieldName);
                    }
                }
            );

            return new MethodMember(
                methodName,
                returnTypeName,
                body
            )
            {
                Doc = CreateDoc()
                    .AddDocElements(GetMemberDoc(freeze))
                    .AddReplacement("System.Windows.Freezable.", "")
            };
        }


        MethodMember CreateOnFreezeMethod()
        {
            return new MethodMember(
                OnFreezeName,
                "void",
                null
            );
        }


        MethodMember CreateFreezePropertiesMethod(bool declare, IEnumerable<string> freezableProperties)
        {
            // Modifier table: declared on a sealed parent gives "private"; declared on an unsealed
            // parent gives "protected virtual"; not declared gives "protected override", whether
            // or not the parent is sealed.
            string modifiers = declare && Parent.IsSealed ? "private" : "protected " + (declare ? "virtual" : "override");

            string methodName = FreezePropertiesName;
            string returnTypeName = Parent.TypeRepository.GetTypeName(typeof(void));

            BlockMember body = new BlockMember(
                methodName,
                w =>
                {
                    // Only the override form chains to the base class, so a base type's properties
                    // are frozen before this type's own.
                    if (!declare)
                    {
                        w.WriteLine("base.{0}();", methodName);
                    }

                    foreach (var property in freezableProperties)
                    {
                        // For freezable properties Brush and Pen, this writes
                        // "this.Brush.SafeFreeze();" and "this.Pen.SafeFreeze();" in the order the
                        // targets yielded them.
                        w.WriteLine("this.{0}.{1}();", property, SafeFreezeHelperName);
                    }
                }
            );

            MethodMember method = new MethodMember(
                methodName,
                returnTypeName,
                body
            )
            {
                Modifiers = modifiers,
                Doc = CreateDoc().AddSummary("Calls %see:{0}.Freeze% on every freezable property.", FreezableInterfaceName)
            };

            // A non-empty property list adds Guard.Empty to the body. A declared method with no
            // properties instead gets the CA1822 suppression, because its body would touch no
            // instance state. An empty override gets neither.
            if (freezableProperties.Any())
            {
                body.AddGuards(Guard.Empty);
            }
            else if (declare)
            {
                method.AddAttributes(EmptyFreezePropertiesBodyAttribute);
            }

            return method;
        }


        AccessorMember CreateSubpropertyChangedEvent(string fieldName, string fieldType)
        {
            // IFreezable.SubpropertyChanged
            const string EventName = FreezableInterfaceName + "." + SubpropertyChangedEventName;
            // Doubled braces escape literal braces in string.Format, so the add accessor becomes
            // "if (!this.IsFrozen) { this.field += value; }" with the real field name. Once the
            // object is frozen, subscribing and unsubscribing are silently ignored.
            const string Format = "if (!this.IsFrozen) {{ this.{0} {1}= value; }}";
            string addBody = string.Format(Format, fieldName, "+");
            string removeBody = string.Format(Format, fieldName, "-");
            // The name "IFreezable.SubpropertyChanged" makes this an explicit interface
            // implementation. ObserveMember carries the add accessor and UpdateMember carries the
            // remove accessor.
            return new AccessorMember(
                EventName,
                fieldType
            )
            {
                Modifiers = "event",
                ObserveMember = new BlockMember(
                    "add",
                    addBody
                )
                {
                    WriteName = true
                },
                UpdateMember = new BlockMember(
                    "remove",
                    removeBody
                )
                {
                    WriteName = true
                },
                Doc = CreateDoc()
                    .AddSummary("Occurs when a property changes.")
            };
        }


        MethodMember CreateOnSubpropertyChangedMethod(string fieldName, string fieldType)
        {
            string methodName = "OnSubpropertyChanged";
            // The raiser is private on sealed parents and protected otherwise, matching how
            // FreezeProperties is declared.
            string modifiers = Parent.IsSealed ? "private" : "protected";

            BlockMember body = new BlockMember(
                methodName,
                w =>
                {
                    // The delegate is copied into a local before the null check, so a handler
                    // removed between the check and the call cannot cause a null invocation.
                    w.WriteLine("{0} {1} = this.{2};", fieldType, "handler", fieldName);
                    w.WriteLine("if (!object.ReferenceEquals({0}, null))", "handler");
                    using (Enclose.Braces(w))
                    {
                        w.WriteLine("{0}(this, EventArgs.Empty);", "handler");
                    }
                }
            );

            return new MethodMember(
                methodName,
                "void",
                body
            )
            {
                Modifiers = modifiers,
                Doc = CreateDoc()
                    .AddSummary("Raises the {0} event.", SubpropertyChangedEventName),
                Attributes = { OnEventAttribute }
            };
        }
        #endregion Freezable generation code.






        /// <summary>
        /// Implemented by members that take part in freezing. Freezable marks whether the member is
        /// included, PropertyName is the name used in the generated SafeFreeze call, and Prepare is
        /// invoked from FreezableImplementer.Prepare.
        /// </summary>
        public interface ITarget : IImplementer
        {
            /// <summary>
            /// Gets whether this member is a freezable.
            /// </summary>
            bool Freezable { get; }


            /// <summary>
            /// Gets the name of the property or field.
            /// </summary>
            string PropertyName { get; }


            /// <summary>
            /// Prepares the target to be generated.
            /// </summary>
            void Prepare(FreezableImplementer implementer);
        }
    }
}
