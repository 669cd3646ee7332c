namespace Fennelin.Primitives.Members{

    /// <summary>
    /// Represents a writable entity.
    /// </summary>
    public interface IWritable{
        /// <summary>
        /// Called when the entity should write itself to the writer.
        /// </summary>
        /// <param name="writer">The code writer.</param>
        void Write(ICodeWriter writer);
    }
}
