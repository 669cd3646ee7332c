// Stand-in for Visual Studio's TextTransform.exe (the T4 host), which these machines lack. It takes what
// CyveVio passes to TextTransform.exe, "-out <file> <template>", and hands the work on to Mono.TextTemplating.
using System;
using System.Threading.Tasks;
using Mono.TextTemplating;

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        string inputFile = null;
        string outputFile = null;
        for (int i = 0; i < args.Length; ++i)
        {
            if (args[i] == "-out" && i + 1 < args.Length)
                outputFile = args[++i];
            else
                inputFile = args[i];
        }

        if (inputFile == null || outputFile == null)
        {
            Console.Error.WriteLine("Usage: TextTransform -out <output file> <template file>");
            return 2;
        }

        var generator = new TemplateGenerator();
        bool success = await generator.ProcessTemplateAsync(inputFile, outputFile);
        foreach (System.CodeDom.Compiler.CompilerError error in generator.Errors)
        {
            Console.Error.WriteLine("{0}({1},{2}): {3} {4}: {5}", error.FileName, error.Line, error.Column, error.IsWarning ? "warning" : "error", error.ErrorNumber, error.ErrorText);
        }

        return success && !generator.Errors.HasErrors ? 0 : 1;
    }
}
