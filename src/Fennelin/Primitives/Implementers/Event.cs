/*
 * Generates source text for an event whose delegate type is T: add/remove accessor blocks that
 * update a backing field, and an On-prefixed helper that raises the event. When possible it also
 * generates a second helper that builds the event-args object from constructor arguments. The
 * constructor reads T's Invoke signature to find the args type. Prepare then fixes the helper
 * accessibility and chooses the args constructor. Accessor reads those results, so Prepare must
 * run first. An existing EventInfo can supply the name and description from its XML documentation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers {
	/// <summary>
	/// T must be a delegate type whose Invoke takes exactly two parameters; the second one becomes
	/// the args type.
	/// </summary>
	public sealed class Event<T> : AccessorImplementer<T> {
		private const string ArgsName = "e";
		public const string EventFieldNamePrefix = "_privateBackingFieldForEvent_";
		private const string EventSummaryPrefix = "Occurs when ";
		private const string HelperSummaryTemplate = "Raises the %see:parent_type.{0}% event.";
		internal const string DescriptionFormat = "Occurs when {0}.";

		private const string ObserveAccessorName = "add";
		private const string UpdateAccessorName = "remove";

		private readonly Type argsType_;
		private readonly string argsTypeName_;
		private readonly string onHelperName_;
		private readonly AttributeMember onHelperAttribute_;
		private readonly EventInfo existingEvent_;

		/// <summary>
		/// Both of these are assigned in Prepare, which Accessor and the helper builders depend on.
		/// </summary>
		private string helperModifiers_;
		private ConstructorInfo argsConstructor_;

		public bool EnableArgsConvenienceMethod { get; set; }

		public Type ArgsType { get { return argsType_; } }
		public string ArgsTypeName { get { return argsTypeName_; } }

		protected override string FieldNamePrefix { get { return EventFieldNamePrefix; } }
		/// <summary>
		/// An event built from an existing EventInfo takes its description from that event's
		/// documentation, so the base description check is switched off for it.
		/// </summary>
		protected override bool EnsureDescription { get { return base.EnsureDescription && existingEvent_ == null; } }

		protected override IEnumerable<InitializationMember> Initializers { get { return Enumerable.Empty<InitializationMember>(); } }

		/// <summary>
		/// Each read builds a fresh member tree. The constructor helper is replaced by Member.Empty
		/// when it cannot be built, so Helpers always has two entries.
		/// </summary>
		protected override AccessorMember Accessor {
			get {
				ParameterMember argsParameter = new ParameterMember(ArgsName, ArgsTypeName) {
					Doc = new Doc(ArgsName, "e", ArgsTypeName, TypeName).AddParam(ArgsName, "An instance of %see:type% that contains the event data.")
				};

				var onHelper = CreateOnEventHelper(argsParameter);
				var onConstructorHelper = CreateOnConstructorHelper() ?? Member.Empty;

				return new AccessorMember(AccessorName, TypeName) {
					Doc = CreateDoc().AddSummary(DescriptionFormat, Description),
					Modifiers = AccessorModifiers + " event",
					ObserveMember = CreateAccessorBlock(ObserveAccessorName, "this." + FieldName + " += value;"),
					UpdateMember = CreateAccessorBlock(UpdateAccessorName, "this." + FieldName + " -= value;"),
					Helpers = { onHelper, onConstructorHelper }
				};
			}
		}

		public Event(PartialType parent, string name, string description) : base(parent, name, description) {
			EnableArgsConvenienceMethod = true;

			MethodInfo invoke = typeof(T).GetMethod("Invoke");
			// Skip(1).Single() throws unless Invoke has exactly two parameters; for
			// EventHandler<FooEventArgs> this yields FooEventArgs.
			ParameterInfo argsParameter = invoke.GetParameters().Skip(1).Single();

			argsType_ = argsParameter.ParameterType;
			argsTypeName_ = Parent.TypeRepository.GetTypeName(argsType_);
			onHelperName_ = "On" + AccessorName;
			onHelperAttribute_ = AttributeMember.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", "Supports the " + AccessorName + " event.");
		}

		public Event(PartialType parent, EventInfo existingEvent) : this(parent, GetExistingEventName(existingEvent), GetExistingEventDescription(existingEvent)) {
			existingEvent_ = existingEvent;
		}

		public override void Prepare() {
			base.Prepare();
			Parent.TypeRepository.AddNamespace(typeof(Interlocked));

			// A sealed parent gets a private helper. Otherwise the helper uses the event's own
			// accessibility, falling back to protected when that is Invalid.
			Accessibility helperAccessibility = Parent.IsSealed ? Accessibility.Private : (Accessibility == Accessibility.Invalid ? Accessibility.Protected : Accessibility);

			helperModifiers_ = GetAccessibilityValue(helperAccessibility);

			if (EnableArgsConvenienceMethod) {
				// Picks the public constructor with the most parameters and ignores the
				// parameterless one; with constructors of 0, 1 and 3 parameters, the 3-parameter
				// one wins.
				argsConstructor_ = ArgsType
					.GetConstructors()
					.Where(c => c.GetParameters().Length > 0)
					.OrderByDescending(c => c.GetParameters().Length)
					.FirstOrDefault();

				if (argsConstructor_ != null) {
					foreach (ParameterInfo p in argsConstructor_.GetParameters()) {
						// Each parameter type's namespace is registered so the generated
						// constructor helper compiles.
						Parent.TypeRepository.AddNamespace(p.ParameterType);
					}
				}
			}
		}

		/// <summary>
		/// Returns this so configuration calls can be chained.
		/// </summary>
		[DefaultValue("True")]
		public Event<T> SetEnableArgsConvenienceMethod(bool enable) {
			EnableArgsConvenienceMethod = enable;
			return this;
		}

		private MethodMember CreateOnEventHelper(ParameterMember argsParameter) {
			const string handlerName = "handler";

			BlockMember body = new BlockMember(onHelperName_, w => {
				// The generated code reads the field through CompareExchange with null/null, which
				// is an atomic read that never changes the field. It copies the result to a local
				// first, so an unsubscribe between the null check and the call cannot null it;
				// this is why Prepare registers Interlocked's namespace.
				w.WriteLine("{0} {1} = Interlocked.CompareExchange(ref this.{2}, null, null);", TypeName, handlerName, FieldName);
				w.WriteLine("if (!object.ReferenceEquals({0}, null))", handlerName);
				using (Enclose.Braces(w)) {
					w.WriteLine("{0}(this, " + ArgsName + ");", handlerName);
				}
			}).AddGuards(Guard.NotNull(CreateDoc(), ArgsName, true));

			// Only non-sealed parents get a virtual helper, so derived types can override how the
			// event is raised.
			string modifiers = helperModifiers_ + (Parent.IsSealed ? "" : " virtual");

			return new MethodMember(onHelperName_, "void", body) {
				Modifiers = modifiers,
				Doc = CreateDoc(onHelperName_).AddSummary(HelperSummaryTemplate, AccessorName).UseDocMembers(false),
				Parameters = { argsParameter }
			};
		}

		private MethodMember CreateOnConstructorHelper() {
			// Returns null when the args assembly has no XML documentation or Prepare chose no
			// constructor.
			if (!XmlDocumentation.HasXmlDocumentation(ArgsType.Assembly) || argsConstructor_ == null) {
				return null;
			}

			var parameters = MethodMember.GetParameters(argsConstructor_, (name, type, description) =>
				string.IsNullOrEmpty(description) ? null : CreateParameter(name, type, description));

			// Any constructor parameter without a description aborts the helper, so that every
			// generated parameter is documented.
			if (parameters.Any(p => p == null)) {
				return null;
			}

			// For constructor parameters named sender and count this gives "sender, count", which
			// is passed straight to the args constructor.
			string argsArgumentString = Util.Join(parameters.Select(p => p.Name), ", ");
			BlockMember body = new BlockMember(onHelperName_, w => {
				w.WriteLine("{0} {1} = new {0}({2});", ArgsTypeName, ArgsName, argsArgumentString);
				w.WriteLine("this.On{0}({1});", AccessorName, ArgsName);
			});

			return new MethodMember(onHelperName_, "void", body) {
				Modifiers = helperModifiers_,
				Doc = CreateDoc(onHelperName_).AddSummary(HelperSummaryTemplate, AccessorName).UseDocMembers(false),
				Attributes = { onHelperAttribute_ }
			}.AddParameters(parameters);
		}

		private static string GetExistingEventName(EventInfo existingEvent) {
			Ensure.NotNull(existingEvent);

			string eventName = existingEvent.Name;
			// Only the first character is lowercased: "ValueChanged" becomes "valueChanged".
			return Char.ToLowerInvariant(eventName[0]) + eventName.Substring(1);
		}

		private static string GetExistingEventDescription(EventInfo existingEvent) {
			Ensure.NotNull(existingEvent);

			string summary = XmlDocumentation.GetSummary(existingEvent);
			Ensure.ArgSatisfies(summary.StartsWith(EventSummaryPrefix), "existingEvent", "Documentation for event {0} does not begin with expected '{1}' text.", existingEvent.Name, EventSummaryPrefix);

			// "Occurs when the value changes." becomes "the value changes", which
			// DescriptionFormat later turns back into the full sentence.
			return summary.Substring(EventSummaryPrefix.Length).TrimEnd('.');
		}
	}
}
