using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Compiles a mod's scripts (every .cs file under its Script folder) against the game's loaded assemblies and loads the result.
    /// </summary>
    public static class LibCompiler
    {
        public static Assembly CompileAndLoad(string folderPath, string name, ref byte[] dllBytes, ref byte[] pdbBytes)
        {
            var parseOptions = new CSharpParseOptions(LanguageVersion.Latest);
            var trees = Directory.GetFiles(folderPath, "*.cs", SearchOption.AllDirectories)
                .Select(x => CSharpSyntaxTree.ParseText(SourceText.From(File.ReadAllText(x), Encoding.UTF8), parseOptions, x))
                .ToArray();
            var references = ((AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string)?.Split(Path.PathSeparator)).EmptyIfNull()
                .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic).Select(x => x.Location))
                .Where(x => x.IsNotNullOrEmpty() && File.Exists(x))
                .Distinct()
                .Select(x => MetadataReference.CreateFromFile(x));
            var assemblyName = $"Mod_{new string((name ?? "Lib").Where(char.IsLetterOrDigit).ToArray())}_{Guid.NewGuid():N}";
            var compilation = CSharpCompilation.Create(assemblyName, trees, references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: true));

            using var dll = new MemoryStream();
            using var pdb = new MemoryStream();
            var result = compilation.Emit(dll, pdb, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb));
            if (!result.Success)
            {
                Debug.LogError($"Failed to compile the scripts of '{name}':\n" +
                               result.Diagnostics.Where(x => x.Severity == DiagnosticSeverity.Error).Select(x => x.ToString()).JoinStrings("\n"));
                return null;
            }

            dllBytes = dll.ToArray();
            pdbBytes = pdb.ToArray();
            return Assembly.Load(dllBytes, pdbBytes);
        }
    }
}
