using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace Sysazo.Core.Helpers
{
    /// <summary>
    /// Compiles the C# source of the content types designed in the admin.
    /// </summary>
    public static class CompilationHelper
    {
        private static readonly Regex _separator = new Regex(@"[^\p{L}\p{Nd}_]+(.?)", RegexOptions.Compiled);

        /// <summary>
        /// Makes a C# identifier of a name: characters that cannot be in one are dropped and the letter
        /// after them is upper-cased ("news article" becomes "newsArticle"); a valid identifier stays as it is.
        /// </summary>
        public static string ToIdentifier(this string name)
        {
            var identifier = _separator.Replace(name, m => m.Groups[1].Value.ToUpperInvariant());
            using (var provider = new CSharpCodeProvider())
            {
                return provider.IsValidIdentifier(identifier) ? identifier : "_" + identifier;
            }
        }

        /// <summary>
        /// Compiles the source in memory (to check it).
        /// </summary>
        public static CompilerResults CompileSource(string source, string[] referenceAssemblies)
        {
            return Compile(new[] { source }, referenceAssemblies, null);
        }

        /// <summary>
        /// Compiles the sources into the assembly file outputAssembly.
        /// </summary>
        public static CompilerResults CompileSources(string[] sources, string[] referenceAssemblies, string outputAssembly)
        {
            return Compile(sources, referenceAssemblies, outputAssembly);
        }

        private static CompilerResults Compile(string[] sources, string[] referenceAssemblies, string outputAssembly)
        {
            var parameters = new CompilerParameters(referenceAssemblies.Select(ResolveReference).ToArray())
            {
                GenerateExecutable = false,
                GenerateInMemory = outputAssembly == null
            };
            if (outputAssembly != null) parameters.OutputAssembly = outputAssembly;

            using (var provider = new CSharpCodeProvider())
            {
                return provider.CompileAssemblyFromSource(parameters, sources);
            }
        }

        // A reference named by file only ("Sysazo.Core.dll") points to the loaded assembly of that name, if any.
        private static string ResolveReference(string reference)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => !x.IsDynamic &&
                string.Equals(x.GetName().Name + ".dll", reference, StringComparison.OrdinalIgnoreCase));
            return loaded != null && !string.IsNullOrEmpty(loaded.Location) ? loaded.Location : reference;
        }
    }
}
