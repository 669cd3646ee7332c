/*
 * Models and emits a generated method, constructor or partial method declaration. A method whose
 * body is null is treated as partial: it is written as a bodiless partial signature ending in a
 * semicolon. Otherwise the signature is followed by the body block. Before writing, the method's
 * doc is updated with each parameter's doc and any extra dependent docs, and body guards are added
 * to it as exceptions. A helper reads an existing method's parameters through reflection and its
 * XML documentation. A constant member emits a single const declaration line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Fennelin;

namespace Fennelin.Primitives.Members
{
    public sealed class MethodMember : HelpedMember
    {
        private readonly List<ParameterMember> parameters_ = new List<ParameterMember>();
        private readonly List<Doc> docDependencies_ = new List<Doc>();

        private readonly BlockMember body_;

        public override Extensions UsedExtensions
        {
            // Combines the extensions of the base member, the body (or Empty when partial) and all
            // parameters, so nothing used anywhere in the method is missed.
            get { return base.UsedExtensions | (Body ?? Empty).UsedExtensions | Parameters.GetUsedExtensions(); }
        }

        public bool IsPartialMethod
        {
            get { return Body == null; }
        }

        public IList<ParameterMember> Parameters
        {
            get { return parameters_; }
        }

        public IList<Doc> DocDependencies
        {
            get { return docDependencies_; }
        }

        public BlockMember Body
        {
            get { return body_; }
        }

        public MethodMember(string name, string returnType, BlockMember body = null)
            : base(name, returnType, !IsConstructor(body), "public")
        {
            body_ = body;
            SpaceOutput = true;
        }

        public MethodMember AddParameters(IEnumerable<ParameterMember> parameters)
        {
            parameters_.AddRange(parameters);
            return this;
        }

        public static IEnumerable<ParameterMember> GetParameters(MethodBase existingMethod, Func<string, Type, string,
            ParameterMember> createParameter)
        {
            Ensure.NotNull(existingMethod, createParameter);
            var existingParameters = existingMethod.GetParameters();
            // Default documentation maps every parameter name to an empty string, so parameters
            // are still produced when the XML docs can't be read.
            var documentation = existingParameters.Select(p => p.Name).ToDictionary(n => n, n => "");
            try
            {
                var docMember = XmlDocumentation.GetDocMember(existingMethod);
                // When the XML docs are read, this dictionary replaces the default one; a
                // parameter absent from the param elements gets empty documentation below.
                documentation = docMember.Elements("param").ToDictionary(
                    paramDoc => paramDoc.Attribute("name").Value, paramDoc => paramDoc.GetElementValue());

            }
            catch (Exception ex)
            {
                // Failure to read docs only logs a warning; parameters are still yielded with the
                // default documentation.
                Trace.TraceWarning("Could not get documentation for existing method {0}:{1}{2}", existingMethod,
                    Environment.NewLine, ex);
            }
            // As an iterator, none of this, the doc lookup included, runs until the result is
            // enumerated.
            foreach (var p in existingParameters)
            {
                var name = p.Name;
                yield return createParameter(name, p.ParameterType, documentation.ContainsKey(name) ? documentation[name] : "");
            }
        }

        protected override void WriteDoc(ICodeWriter writer)
        {
            if (Doc != null)
            {
                // Parameter and dependency docs are merged in before the base writes the method
                // doc, so their settings are part of it.
                Doc.UpdateSettings(Parameters.Select(p => p.Doc));
                Doc.UpdateSettings(DocDependencies);
            }
            base.WriteDoc(writer);
            // Partial declarations skip the per-parameter documentation.
            if (!IsPartialMethod)
            {
                WriteMemberDocumentation(writer, Parameters);
            }
        }

        protected override void WriteCore(ICodeWriter writer)
        {
            // An empty type, as with constructors, gets no trailing space. With "void" and "Run",
            // the output is "void Run".
            var returnType = Type + (Type.Length > 0 ? " " : "");

            // A partial method keeps only a static modifier before "partial"; access modifiers are
            // dropped.
            var modifiers = IsPartialMethod ? (Modifiers.Contains("static") ? "static " : "") + "partial" : Modifiers;
            writer.Write("{0} {1}{2}", modifiers, returnType, Name);
            using (Enclose.Parenthesis(writer))
                WriteMembers(writer, Parameters, (i, last) => writer.Write(", "));
            if (IsPartialMethod)
                writer.WriteLine(";");
            else
            {
                writer.WriteLine();
                Body.Write(writer);
            }
        }

        protected override void OnDocChanged()
        {
            base.OnDocChanged();
            // A partial method has no body and so no guards.
            if (Doc != null && Body != null)
                Doc.AddExceptions(Body.Guards);
        }

        static bool IsConstructor(BlockMember body)
        {
            var trimmedName = (body != null ? body.Name.Trim() : null);
            // True only when the trimmed body name begins with '.' or ':'; a null body is never a
            // constructor.
            return trimmedName != null && (trimmedName[0] == '.' || trimmedName[0] == ':');
        }
    }

    public sealed class ConstantMember : ModifiedTypedMember
    {
        private readonly string value_;

        public override Extensions UsedExtensions
        {
            get { return Extensions.None; }
        }

        public string Value
        {
            get { return value_; }
        }

        public ConstantMember(string name, string type, string value)
            : base(name, type, "public const")
        {
            // A constant needs a value; empty text would produce an invalid declaration.
            Ensure.NotNullOrEmpty(value);
            value_ = value;
            SpaceOutput = true;
        }

        protected override void WriteCore(ICodeWriter writer)
        {
            // For "Max", "int" and "10" this writes "public const int Max = 10;".
            writer.WriteLine("{0} {1} {2} = {3};", Modifiers, Type, Name, Value);
        }
    }
}
