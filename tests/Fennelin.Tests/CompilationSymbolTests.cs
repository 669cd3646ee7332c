using Xunit;

namespace Fennelin.Tests
{
    public class CompilationSymbolTests
    {
        [Fact]
        public void ToStringWritesIfAndElseDirectives()
        {
            Assert.Equal("#if DEBUG", new CompilationSymbol("DEBUG").ToString());
            Assert.Equal("#else // !DEBUG", new CompilationSymbol("DEBUG", true).ToString());
            Assert.Equal("", CompilationSymbol.None.ToString());
        }
    }
}
