/*
 * Builds the C# source for an IEquatable<T> implementation on a partial type. The generated
 * members are a typed Equals, optional == and != operators, an Equals override and a GetHashCode
 * override. InterfaceMembers gathers the equatable targets and lazily yields one builder result
 * per member. Each builder wraps a writer callback in a BlockMember that emits the code lines. The
 * constructor records whether the base type already implements IEquatable<>. That flag chooses
 * between chaining to base.Equals and base.GetHashCode and between the two Equals overrides. The
 * Equals and GetHashCode modes pick, through GetTargets, property comparisons, the
 * EqualsCore/GetHashCodeCore hooks, or both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
	public sealed class EquatableInterface : InterfaceImplementer<IEquatable<object>>
	{
		/// <summary>
		/// Closed over object so the constructor can swap "&lt;object&gt;" for the parent type
		/// name; builders call GetGenericTypeDefinition on it to reach the open interface's Equals.
		/// </summary>
		private static readonly Type InterfaceType = typeof(IEquatable<object>);

		/// <summary>
		/// True when any generic interface of the base type has IEquatable&lt;&gt; as its
		/// definition; fixed at construction.
		/// </summary>
		private readonly bool isBaseEquatable_;


		public bool ImplementOperators { get; set; }

		public Implementation EqualsImplementation { get; set; }

		public Implementation GetHashCodeImplementation { get; set; }

		public bool VerifyExactType { get; set; }

		/// <summary>
		/// Gets a target and true for Equals or false for GetHashCode, and returns a composite
		/// format or null for the default; Equals formats get {0} parameter, {1} property, {2}
		/// type, while GetHashCode formats get {0} property, {1} type.
		/// </summary>
		public Func<ITarget, bool, string> FormatSelector { get; set; }


		protected override IEnumerable<Member> InterfaceMembers
		{
			get
			{
				var equatableProperties = GetTargetData<ITarget, ITarget>(
					t => t.Equatable,
					t => t);

				// The iterator is lazy, so this check runs on enumeration; with no equatable
				// targets and no Custom flag, the generated Equals would have nothing to compare.
				Ensure.Satisfies(
					EqualsImplementation.HasFlag(Implementation.Custom) || equatableProperties.Any(),
					"No equatable properties found.");

				yield return CreateInterfaceEqualsMethod(equatableProperties);

				if (ImplementOperators)
				{
					yield return CreateOperatorMethod(true);
					yield return CreateOperatorMethod(false);
				}

				// A zero mode emits no override at all.
				if (EqualsImplementation != default(Implementation))
				{
					// An equatable base already has a typed Equals taking the base type, so that
					// one is overridden instead of object.Equals.
					if (isBaseEquatable_)
					{
						yield return CreateInterfaceEqualsOverride();
					}
					else
					{
						yield return CreateObjectEqualsOverride();
					}
				}

				if (GetHashCodeImplementation != default(Implementation))
				{
					yield return CreateObjectGetHashCodeOverride(equatableProperties);
				}
			}
		}


		public EquatableInterface(PartialType parent)
			: base(parent, parent.TypeRepository.GetTypeName(InterfaceType)
                .Replace("<object>", "<" + parent.TypeName + ">"))
		{
			// The generated bodies refer to EqualityComparer<T>, so its namespace is registered.
			Parent.TypeRepository.AddNamespace(typeof(System.Collections.Generic.EqualityComparer<>));

			Type baseType = Parent.BaseType;
			isBaseEquatable_ = baseType.GetInterfaces()
				.Where(i => i.IsGenericType)
				.Select(i => i.GetGenericTypeDefinition())
				.Contains(typeof(IEquatable<>));

			// Operators are on by default only when the base type is not already equatable.
			ImplementOperators = !isBaseEquatable_;

			EqualsImplementation = Implementation.Auto;
			GetHashCodeImplementation = Implementation.Auto;
		}


		public override void Prepare()
		{
			// The check runs before base and target preparation, so a DependencyObject-derived
			// type fails first.
			bool isDO = typeof(System.Windows.DependencyObject).IsAssignableFrom(Parent.Type);
			Ensure.Satisfies(!isDO, "Cannot implement IEquatable<T> on type derived from DependencyObject.");

			base.Prepare();
			PrepareTargets<ITarget>(t => t.Prepare(this));
		}


		[DefaultValue("<none>")]
		public EquatableInterface SetImplementOperators(bool implementOperators)
		{
			ImplementOperators = implementOperators;
			return this;
		}

		[DefaultValue("Auto,Custom,AutoAndCustom")]
		public EquatableInterface SetEqualsImplementation(Implementation equalsImplementation)
		{
			EqualsImplementation = equalsImplementation;
			return this;
		}

		[DefaultValue("Auto,Custom,AutoAndCustom")]
		public EquatableInterface SetGetHashCodeImplementation(
			Implementation getHashCodeImplementation)
		{
			GetHashCodeImplementation = getHashCodeImplementation;
			return this;
		}

		public EquatableInterface SetVerifyExactType(bool verifyExactType)
		{
			VerifyExactType = verifyExactType;
			return this;
		}

		public EquatableInterface SetFormatSelector(Func<ITarget, bool, string> formatSelector)
		{
			FormatSelector = formatSelector;
			return this;
		}

		private MethodMember CreateMethod(
			string name, string returnType, BlockMember body, XElement existingDoc, string additionalModifiers, params ParameterMember[] parameters)
		{
			// Without a source doc, InheritFrom is set to empty; otherwise only the param and
			// exception elements of the base method's doc are copied. Extra modifiers are appended
			// after a space.
			var method = new MethodMember(name, returnType, body) { Doc = CreateDoc() }.AddParameters(parameters);
			if (existingDoc == null)
			{
				method.Doc.InheritFrom = "";
			}
			else
			{
				method.Doc.AddDocElements(XmlDocumentation.FilterElements(existingDoc, "param", "exception"));
			}
			if (!string.IsNullOrEmpty(additionalModifiers))
			{
				method.Modifiers += " " + additionalModifiers;
			}
			return method;
		}

		private MethodMember CreateInterfaceEqualsMethod(IEnumerable<ITarget> equatableProperties)
		{
			var typeRepository = Parent.TypeRepository;

			var baseMethod = InterfaceType.GetGenericTypeDefinition().GetMethod("Equals");
			var parameter = MethodMember.GetParameters(baseMethod, CreateParameter).Single();
			var parameterName = parameter.Name;

			string name = baseMethod.Name;
			string returnType = typeRepository.GetTypeName(baseMethod.ReturnType);

			var formatSelector = FormatSelector ?? ((p, e) => null);

			// For a reference type with properties X and Y, this emits "return
			// !object.ReferenceEquals(other, null)", then "&&
			// EqualityComparer<int>.Default.Equals(this.X, other.X)" and the same for Y. An
			// equatable base starts the chain with base.Equals instead.
			var body = new BlockMember(name, w =>
			{
				w.Write("return ");
				using (Enclose.Indent(w))
				{
					if (isBaseEquatable_)
					{
						w.WriteLine("base.Equals({0})", parameterName);
						w.Write("&& ");
					}
					else if (!Parent.Type.IsValueType)
					{
						w.WriteLine("!object.ReferenceEquals({0}, null)", parameterName);
						w.Write("&& ");
					}

					// Exact-type checking is skipped for value types, which cannot be subclassed.
					if (VerifyExactType && !Parent.Type.IsValueType)
					{
						w.WriteLine("this.GetType() == {0}.GetType()", parameterName);
						w.Write("&& ");
					}

					var targets = GetTargets(equatableProperties, EqualsImplementation);
					Util.Iterate(targets, (i, last) =>
					{
						w.WriteLine();
						w.Write("&& ");
					},
					(i, p) =>
					{
						// A null target is the Custom marker added by GetTargets.
						if (p == null)
						{
							w.Write("this.EqualsCore({0})", parameterName);
						}
						else
						{
							string format = formatSelector(p, true) ?? "EqualityComparer<{2}>.Default.Equals(this.{1}, {0}.{1})";
							w.Write(format, parameterName, p.PropertyName, p.TypeName);
						}
					});

					w.WriteLine(";");
				}
			});

			// The typed Equals is virtual unless the type is sealed or the Custom flag is set.
			string modifier = Parent.IsSealed || EqualsImplementation.HasFlag(Implementation.Custom) ? null : "virtual";
			var doc = XmlDocumentation.GetDocMember(baseMethod);
			return CreateMethod(name, returnType, body, doc, modifier, parameter);
		}

		private MethodMember CreateInterfaceEqualsOverride()
		{
			var typeRepository = Parent.TypeRepository;

			string baseTypeName = Parent.BaseTypeName;
			var baseMethod = InterfaceType.GetGenericTypeDefinition().GetMethod("Equals");
			var parameter = MethodMember.GetParameters(baseMethod, (name, type, description) =>
				new ParameterMember(name, baseTypeName)).Single();
			var parameterName = parameter.Name;

			string methodName = baseMethod.Name;
			string returnType = typeRepository.GetTypeName(baseMethod.ReturnType);

			var body = new BlockMember(methodName, w =>
			{
				// The as-cast turns a base-typed argument of another type into null before the
				// typed Equals runs.
				w.WriteLine("return this.Equals({0} as {1});", parameterName, Parent.TypeName);
			});

			var method = CreateMethod(methodName, returnType, body, null, "override", parameter);
			// Keeps the base-typed overload out of editor completion lists.
			method.Attributes.Add(AttributeMember.EditorBrowsableNever);
			return method;
		}

		private MethodMember CreateOperatorMethod(bool isEqualityOperator)
		{
			string operatorMethodName = "operator " + (isEqualityOperator ? "==" : "!=");
			string verb = isEqualityOperator ? "the same value" : "different values";
			// The " or null" suffix goes into the parameter docs of reference types only.
			string nullability = Parent.Type.IsValueType ? "" : " or null";

			var left = new ParameterMember("left", Parent.TypeName);
			var right = new ParameterMember("right", Parent.TypeName);
			string argumentString = left.Name + ", " + right.Name;

			var body = new BlockMember(operatorMethodName, w =>
			{
				// For != on Point this emits "return !EqualityComparer<Point>.Default.Equals(left,
				// right);", which reuses the generated typed Equals.
				w.WriteLine("return {0}EqualityComparer<{2}>.Default.Equals({1});",
					isEqualityOperator ? "" : "!", argumentString, Parent.TypeName);
			});

            return new MethodMember(operatorMethodName, "bool", body)
			{
                Doc = CreateDoc()
                    .AddSummary("Determines whether two specified {0} objects have {1}.", "%see:parent_type%", verb)
                    .AddReturns("true if the value of %paramref:left% is the same as the value of %paramref:right%; otherwise, false.")
                    .AddParam(left.Name, "A {0} object{1}.", "%see:parent_type%", nullability)
                    .AddParam(right.Name, "A {0} object{1}.", "%see:parent_type%", nullability),
				Modifiers = "public static",
				Parameters = { left, right }
			};
		}

		private MethodMember CreateObjectEqualsOverride()
		{
			var typeRepository = Parent.TypeRepository;

			var baseMethod = typeof(object).GetMethod("Equals", new[] { typeof(object) });
			var parameter = MethodMember.GetParameters(baseMethod, CreateParameter).Single();
			var parameterName = parameter.Name;

			string typeName = Parent.TypeName;
			string name = baseMethod.Name;
			string returnType = typeRepository.GetTypeName(baseMethod.ReturnType);

			var body = new BlockMember(name, w =>
			{
				// Value types need an is-test and an unboxing cast; reference types use an
				// as-cast, and their override is sealed.
				if (Parent.Type.IsValueType)
				{
					w.WriteLine("return {0} is {1}", parameterName, typeName);
					using (Enclose.Indent(w))
					{
						w.WriteLine("&& this.Equals(({1}){0});", parameterName, typeName);
					}
				}
				else
				{
					w.WriteLine("return this.Equals({0} as {1});", parameterName, typeName);
				}
			});

			string modifier = (Parent.Type.IsValueType ? "" : "sealed ") + "override";
			var doc = XmlDocumentation.GetDocMember(baseMethod);
			return CreateMethod(name, returnType, body, doc, modifier, parameter);
		}

		private MethodMember CreateObjectGetHashCodeOverride(IEnumerable<ITarget> equatableProperties)
		{
			var baseMethod = typeof(object).GetMethod("GetHashCode", Type.EmptyTypes);

			string name = baseMethod.Name;
			string returnType = Parent.TypeRepository.GetTypeName(baseMethod.ReturnType);

			var formatSelector = FormatSelector ?? ((p, e) => null);

			var body = new BlockMember(name, w =>
			{
				// Terms are combined as hash * 33 XOR next. For properties A and B with no
				// equatable base, this gives "hash = H(A);" then "hash = ((hash << 5) + hash) ^
				// H(B);". An equatable base seeds hash with base.GetHashCode(), so every term is
				// combined.
				w.Write(returnType + " hash = ");

				if (isBaseEquatable_)
				{
					w.WriteLine("base.GetHashCode();");
					w.Write("hash = ");
				}

				var targets = GetTargets(equatableProperties, GetHashCodeImplementation);
				Util.Iterate(targets,
					(i, last) => w.Write("hash = "),
					(i, p) =>
					{
						if (isBaseEquatable_ || i > 0)
						{
							w.Write("((hash << 5) + hash) ^ ");
						}

						if (p == null)
						{
							w.Write("this.GetHashCodeCore()");
						}
						else
						{
							string format = formatSelector(p, false) ?? "EqualityComparer<{1}>.Default.GetHashCode(this.{0})";
							w.Write(format, p.PropertyName, p.TypeName);
						}
						w.WriteLine(";");
					});

				w.WriteLine("return hash;");
			});

			// Only reference types whose hash mode has the Custom flag get a sealed override.
			string modifier = (Parent.Type.IsValueType ||
				!GetHashCodeImplementation.HasFlag(Implementation.Custom) ? "" : "sealed ") + "override";

			var doc = XmlDocumentation.GetDocMember(baseMethod);
			return CreateMethod(name, returnType, body, doc, modifier);
		}

		/// <summary>
		/// Auto adds every equatable target, and Custom appends a null marker last; with both flags
		/// the hook runs after the property terms.
		/// </summary>
		private static IEnumerable<ITarget> GetTargets(IEnumerable<ITarget> equatableProperties, Implementation implementation)
		{
			var props = new List<ITarget>();
			if (implementation.HasFlag(Implementation.Auto))
			{
				props.AddRange(equatableProperties);
			}
			if (implementation.HasFlag(Implementation.Custom))
			{
				props.Add(null);
			}
			return props;
		}

		/// <summary>
		/// Contract for members that can join generated equality; PropertyName is written into the
		/// generated member-access expressions.
		/// </summary>
		public interface ITarget : IImplementer
		{
			bool Equatable { get; set; }

			string PropertyName { get; }


			void Prepare(EquatableInterface implementer);
		}
	}
}
