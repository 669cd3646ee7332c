/*
 * Makes the generated type implement INotifyPropertyChanged. It emits the PropertyChanged event
 * members only when the base type does not already implement the interface and
 * InheritImplementation is off. Preparing it also requires PropertyNameConstants under the same
 * condition, because targets use those constants when they raise notifications. Each target then
 * registers this implementer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
    public sealed class NotifyPropertyChangedInterface : InterfaceImplementer<INotifyPropertyChanged>
    {
        public bool InheritImplementation { get; set; }

        protected override IEnumerable<Member> InterfaceMembers
        {
            get
            {
                Type baseType = Parent.Type.BaseType;
                // When the base type already implements the interface, no event is emitted, and
                // the members inherited from the base are relied on.
                bool alreadyImplemented = typeof(INotifyPropertyChanged).IsAssignableFrom(baseType);

                if (!alreadyImplemented && !InheritImplementation)
                {
                    EventInfo eventInfo = typeof(INotifyPropertyChanged).GetEvent("PropertyChanged");
                    Event<PropertyChangedEventHandler> notifyPropertyChanged = new Event<PropertyChangedEventHandler>(Parent, eventInfo);

                    // The event must be prepared before its Members are read.
                    notifyPropertyChanged.Prepare();

                    foreach (var member in notifyPropertyChanged.Members)
                    {
                        yield return member;
                    }
                }
            }
        }

        public NotifyPropertyChangedInterface(PartialType parent)
            : base(parent)
        {
        }

        public override void Prepare()
        {
            base.Prepare();

            // Property name constants are requested under this implementer's own condition, so the
            // constants exist wherever the notification calls do.
            RequireImplementer<PropertyNameConstants>(Condition, c => Parent.ImplementPropertyNameConstants(c));

            PrepareTargets<ITarget>(t => t.Prepare(this));
        }

        public NotifyPropertyChangedInterface SetInheritImplementation(bool inheritImplementation)
        {
            InheritImplementation = inheritImplementation;
            return this;
        }

        public interface ITarget : IImplementer
        {
            bool ShouldNotify { get; }

            void Prepare(NotifyPropertyChangedInterface implementer);
        }
    }
}
