using System;
using System.IO;
using Saxon.Api;

// Transform [-licensed] STYLESHEET [SOURCE] [name=value ...] [-it:name] [-im:name]
// Compiles the stylesheet, runs it on the source document and writes the result to standard output.
// -licensed runs it on a Processor of the licensed edition.
// Each static or dynamic error is written to standard error with its code and line number.
internal static class Program
{
    private static int Main(string[] args)
    {
        string stylesheet = null, source = null;
        // The edition is fixed when the Processor is built, so -licensed is looked for anywhere in
        // the arguments before anything else is made.
        Processor processor = new Processor(Array.IndexOf(args, "-licensed") >= 0);
        XsltCompiler compiler = processor.NewXsltCompiler();
        int errors = 0;
        // Only errors are counted and printed. The count lets the SaxonApiException handler skip
        // errors already printed here. Warnings are dropped.
        compiler.ErrorReporter = e =>
        {
            if (!e.IsWarning)
            {
                errors++;
                Report(e.ErrorCode, e.LineNumber, e.ModuleUri, e.Message);
            }
        };
        try
        {
            XsltTransformer transformer = null;
            foreach (string arg in args)
            {
                // Options are passed over here and applied after compiling, because the
                // transformer they set exists only then.
                if (arg == "-licensed" || arg.StartsWith("-it:") || arg.StartsWith("-im:") || arg.Contains('='))
                {
                    continue;
                }
                // The first plain argument is the stylesheet. Each later one replaces the source,
                // so only the last counts.
                if (stylesheet == null)
                {
                    stylesheet = arg;
                }
                else
                {
                    source = arg;
                }
            }
            if (stylesheet == null)
            {
                Console.Error.WriteLine("Usage: Transform [-licensed] STYLESHEET [SOURCE] [name=value ...] [-it:name] [-im:name]");
                // Exit codes: 0 success, 1 error, 2 usage.
                return 2;
            }
            using (FileStream xsl = File.OpenRead(stylesheet))
            {
                // An absolute base URI makes relative references in the stylesheet resolve against
                // its own folder rather than the working directory.
                transformer = compiler.Compile(xsl, new Uri(Path.GetFullPath(stylesheet))).Load();
            }
            foreach (string arg in args)
            {
                if (arg.StartsWith("-it:"))
                {
                    transformer.InitialTemplate = new QName("", arg.Substring(4));
                }
                else if (arg.StartsWith("-im:"))
                {
                    transformer.InitialMode = new QName("", arg.Substring(4));
                }
                else if (arg.Contains('='))
                {
                    // The split is at the first '=', so the value may hold more: a=b=c sets
                    // parameter a to "b=c".
                    int eq = arg.IndexOf('=');
                    // An untypedAtomic value is cast to the parameter's declared type, so "3" can
                    // serve as a number.
                    transformer.SetParameter(new QName("", arg.Substring(0, eq)),
                        new XdmAtomicValue(arg.Substring(eq + 1), new QName("http://www.w3.org/2001/XMLSchema", "untypedAtomic")));
                }
            }
            if (source != null)
            {
                transformer.SetInputStream(File.OpenRead(source), new Uri(Path.GetFullPath(source)));
            }
            using Stream stdout = Console.OpenStandardOutput();
            transformer.Run(processor.NewSerializer(stdout));
            return 0;
        }
        catch (SaxonApiException e)
        {
            // A nonzero count means the compiler reporter already printed these errors.
            if (errors == 0)
            {
                Report(e.ErrorCode, e.LineNumber, e.ModuleUri, e.Message);
            }
            return 1;
        }
        catch (Saxon.Hej.trans.LicenseException e)
        {
            // A licence failure has no code or line, so null and -1 make Report leave those parts
            // out.
            Report(null, -1, null, e.Message);
            return 1;
        }
        catch (IOException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    private static void Report(QName code, int line, string module, string message)
    {
        Console.Error.WriteLine("Error" + (code == null ? "" : " " + code.LocalName) + (line < 0 ? "" : " at line " + line)
            + (module == null ? "" : " of " + module) + ": " + message);
    }
}
