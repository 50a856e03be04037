/*
 * Finds C# source files in a directory, optionally recursing into subdirectories. It compiles each
 * file into its own in-memory assembly, then creates and runs script objects by name. Scripter
 * holds one shared set of compiler parameters and a library of ScriptInfo entries keyed by script
 * name. LoadScripts reads and name-checks every file, compiles them all, then throws one exception
 * listing every compile error. InvokeScript looks up a loaded script, creates an instance of the
 * type with the script's name, and calls Initialize and then Main.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace ZenlaRia
{
    public class Scripter
    {
        /// <summary>
        /// Passed to the provider as its "CompilerVersion" option each time LoadScripts compiles.
        /// </summary>
        string compilerVersion;
        /// <summary>
        /// Shared by every compilation. Assemblies added with AddAssembly only reach scripts
        /// compiled by a later LoadScripts call.
        /// </summary>
        CompilerParameters compilerParameters;
        /// <summary>
        /// Keyed by file name without extension. That same key is the type name GetScriptObject
        /// instantiates.
        /// </summary>
        Dictionary<string, ScriptInfo> scriptsLib;

        public Scripter(string compilerVersion = "v4.0")
        {
            this.compilerVersion = compilerVersion;
            this.scriptsLib = new Dictionary<string, ScriptInfo>();
            this.compilerParameters = new CompilerParameters()
                { 
                    GenerateInMemory = true, 
                    GenerateExecutable = false 
                };

            // Referencing the host assembly lets scripts implement IScript.
            this.AddAssembly(typeof(Scripter).Assembly.Location);
        }

        
        public void AddAssembly(string name)
        {
            this.compilerParameters.ReferencedAssemblies.Add(name);
        }

        public void LoadScripts(bool recursiveSearch, string rootDirectory)
        {
            List<ScriptInfo> scriptData = new List<ScriptInfo>();

            // Order matters: a file whose name fails validation throws here, before any
            // compilation. Entries are registered in scriptsLib before compiling.
            LoadFiles(recursiveSearch, rootDirectory, ref scriptData);
            CompileCode(ref scriptData);
            CheckForErrors(ref scriptData);


        }

        private void LoadFiles(bool recursiveSearch, string rootDirectory, ref List<ScriptInfo> scriptData)
        {
            List<string> filePaths = this.SearchDirectories(rootDirectory, recursiveSearch);
            ScriptInfo tempScriptInfo;
            for (int i = 0; i < filePaths.Count; i++)
            {
                // A script's name is its file name without extension, so "Enemy.cs" becomes
                // "Enemy".
                tempScriptInfo = new ScriptInfo(Path.GetFileNameWithoutExtension(filePaths[i]), filePaths[i]);
                tempScriptInfo.Process();
                scriptData.Add(tempScriptInfo);

                // Dictionary.Add throws ArgumentException on a repeated name. This happens with
                // the same file name in two searched directories, or when a file is loaded again
                // by a second LoadScripts call.
                scriptsLib.Add(tempScriptInfo.Name, tempScriptInfo);
            }

        }

        private void CompileCode(ref List<ScriptInfo> scriptData)
        {
            Dictionary<string, string> providerOptions = new Dictionary<string, string> { { "CompilerVersion", this.compilerVersion } };
            // One provider instance compiles every script in this batch.
            CSharpCodeProvider provider = new CSharpCodeProvider(providerOptions);

            foreach (ScriptInfo info in scriptData)
            {
                info.CompileCode(compilerParameters, provider);
            }
        }

        /// <summary>
        /// Gathers the error text of every failed script, so a single exception reports all
        /// failures instead of only the first.
        /// </summary>
        private void CheckForErrors(ref List<ScriptInfo> scriptData)
        {
            bool hasErrors = false;
            StringBuilder details = new StringBuilder();
            foreach (ScriptInfo info in scriptData)
            {
                if (info.HasErrors)
                {
                    hasErrors = true;
                    details.AppendLine(info.Errors);
                }
            }
            if (hasErrors)
                throw new Exception(details.ToString());
        }

        private List<string> SearchDirectories(string sDirStart, bool isRecursive)
        {
            List<string> paths = new List<string>();
            foreach (string file in Directory.GetFiles(sDirStart))
            {
                // Ordinary string equality is case-sensitive, so "Foo.CS" is not picked up.
                if (Path.GetExtension(file) == ".cs")
                {
                    paths.Add(file);
                }
            }
            if (isRecursive)
            {

                // Depth-first order: a directory's own files come before those of its
                // subdirectories.
                foreach (string directory in Directory.GetDirectories(sDirStart))
                {
                    paths.AddRange(this.SearchDirectories(directory, true));
                }
            }
            return paths;
        }


    
        #region Script Instantiation and Invoking
        private T GetScriptObject<T>(string name)
        {
            if (!scriptsLib.ContainsKey(name))
                throw new Exception("No such script: " + name);

            CompilerResults compiledCode = scriptsLib[name].CompiledCode;

            try
            {
                // CreateInstance looks the type up by its full name. The script class must be
                // named exactly like its file and declared outside any namespace, or this returns
                // null.
                Object scriptObj = compiledCode.CompiledAssembly.CreateInstance(name);
                if (scriptObj == null)
                    throw new Exception("Attempted to invoke script: " + name + " but no such script has been loaded.");

                // A type that exists but does not implement T is rejected with a message naming
                // both types.
                if (!(scriptObj is T))
                    throw new Exception("Attempted to cast script " + name + " into type " + typeof(T).Name + " but script is not of that type");
                return (T)scriptObj;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Each call creates a fresh instance. Initialize always runs before Main, and the instance
        /// is returned so the caller can read its state afterwards.
        /// </summary>
        public IScript InvokeScript(string name, object[] objectData)
        {
            IScript script = this.GetScriptObject<IScript>(name);
            script.Initialize(objectData);
            script.Main();
            return script;
        }

        
        #endregion
    
    }

    /// <summary>
    /// Holds one script's source text, compile result and formatted error messages.
    /// </summary>
    class ScriptInfo
    {
        string name, filePath, assembledCode;
        bool hasErrors;
        string errors;
        CompilerResults compiledCode;

        internal string AssembledCode
        {
            get { return assembledCode; }
        }

        internal CompilerResults CompiledCode
        {
            get { return compiledCode; }
        }

        internal bool HasErrors
        {
            get { return hasErrors; }
        }

        internal string Errors
        {
            get { return errors; }
        }

        public string Name
        {
            get { return name; }
        }

        public string FilePath
        {
            get { return filePath; }
        }

        internal ScriptInfo(string name, string filePath)
        {
            this.name = name;
            this.filePath = filePath;
            this.errors = "";
        }

        internal void Process()
        {
            string sourceCode = File.ReadAllText(this.filePath);
            // Validates the name, not the source, so the file name must be a legal identifier;
            // "my-script.cs" is rejected.
            if (!CodeGenerator.IsValidLanguageIndependentIdentifier(this.Name))
            {
                throw new Exception("Script " + this.Name + " is invalid.  The name of the script must follow standard c# class naming rules");
            }
            this.assembledCode = sourceCode;
        }

        internal void CompileCode(CompilerParameters compilerParameters, CSharpCodeProvider provider)
        {
            this.compiledCode = provider.CompileAssemblyFromSource(compilerParameters, assembledCode);
            // Warnings alone leave hasErrors false.
            if (!this.compiledCode.Errors.HasErrors)
            {
                this.hasErrors = false;
            }
            else
            {
                hasErrors = true;
                StringBuilder details = new StringBuilder();
                for (int i = 0; i < this.compiledCode.Errors.Count; i++)
                {
                    // Only real errors are reported. Each one adds four lines: script name,
                    // message, line and column.
                    if (this.compiledCode.Errors[i].IsWarning)
                        continue;
                    details.AppendLine("Error in script " + this.Name);
                    details.AppendLine(this.compiledCode.Errors[i].ErrorText);
                    details.AppendLine("Line:" + this.compiledCode.Errors[i].Line.ToString());
                    details.AppendLine("Column: " + this.compiledCode.Errors[i].Column.ToString());
                }
                this.errors = details.ToString();
            }
        }

    }

    /// <summary>
    /// Contract every script class must implement to be run by InvokeScript.
    /// </summary>
    public interface IScript
    {
        void Initialize(object[] objectData);
        void Main();

    }
}
