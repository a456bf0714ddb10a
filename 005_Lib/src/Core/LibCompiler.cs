using System.Reflection;

namespace GameCore
{
    public static class LibCompiler
    {
        public static Assembly CompileAndLoad(string folderPath, string name, ref byte[] dllBytes, ref byte[] pdbBytes) => null;
    }
}
