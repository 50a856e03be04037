/*
 * Tests Scripter by writing C# source files into a random temporary folder, loading them with
 * LoadScripts and running them through InvokeScript. Generated scripts implement ZenlaRia.IScript
 * and store their own class name at a chosen index of the array handed to InvokeScript, so an
 * assertion on that array shows which script ran. Other tests cover subfolder recursion, the error
 * messages for compile failures, file and class name mismatches and non-script classes, and
 * referencing an extra assembly.
 */
using System;
using System.IO;
using Xunit;
using ZenlaRia;

namespace Tests
{
    public class ScripterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into its own folder.
        /// </summary>
        string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Returns the folder holding the file, so a test can load just that folder.
        /// </summary>
        string Write(string file, string code)
        {
            string path = Path.Combine(this.directory, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, code);
            return Path.GetDirectoryName(path);
        }

        static string Writer(string name, int index)
        {
            // Writer("first", 0) yields a class first whose Main sets data[0] to "first"; the
            // class name matches the file name passed to Write.
            return "public class " + name + " : ZenlaRia.IScript { object[] data; "
                + "public void Initialize(object[] objectData) { this.data = objectData; } "
                + "public void Main() { this.data[" + index + "] = \"" + name + "\"; } }";
        }

        [Fact]
        public void LoadScriptsCompilesEachFileAndInvokeScriptRunsItByName()
        {
            this.Write("first.cs", Writer("first", 0));
            // The unused local only raises a compiler warning, so loading is expected to succeed
            // despite it.
            this.Write("second.cs", Writer("second", 1).Replace("public void Main() {", "public void Main() { int unused;"));
            Scripter scripter = new Scripter();
            scripter.LoadScripts(false, this.directory);
            object[] data = new object[2];

            // Running second before first shows lookup is by name, not load order, and both
            // scripts fill the same array.
            scripter.InvokeScript("second", data);
            Assert.Equal(new object[] { null, "second" }, data);
            scripter.InvokeScript("first", data);
            Assert.Equal(new object[] { "first", "second" }, data);
        }

        [Fact]
        public void SubfolderScriptsAreFoundOnlyWhenRecursive()
        {
            this.Write(Path.Combine("sub", "deep.cs"), Writer("deep", 0));
            Scripter flat = new Scripter();
            flat.LoadScripts(false, this.directory);
            // A flat load skips the sub folder, so deep is unknown.
            Exception error = Assert.Throws<Exception>(() => flat.InvokeScript("deep", new object[1]));
            Assert.Equal("No such script: deep", error.Message);

            Scripter recursive = new Scripter();
            recursive.LoadScripts(true, this.directory);
            object[] data = new object[1];
            recursive.InvokeScript("deep", data);
            Assert.Equal("deep", data[0]);
        }

        [Fact]
        public void ErrorPathsAreReported()
        {
            Exception error = Assert.Throws<Exception>(() => new Scripter().LoadScripts(false,
                this.Write(Path.Combine("broken", "broken.cs"), "public class broken\n{\n    int x = missing;\n    void M() { int unused; }\n}")));
            Assert.Matches("Error in script broken\\r?\\n.+\\r?\\nLine:3\\r?\\nColumn: \\d+", error.Message);
            Assert.DoesNotContain("Line:4", error.Message);

            error = Assert.Throws<Exception>(() => new Scripter().LoadScripts(false,
                this.Write(Path.Combine("named", "my-script.cs"), "public class my_script { }")));
            Assert.Contains("Script my-script is invalid", error.Message);

            Scripter scripter = new Scripter();
            scripter.LoadScripts(false, this.Write(Path.Combine("plain", "plain.cs"), "public class plain { }"));
            // plain does not implement IScript.
            error = Assert.Throws<Exception>(() => scripter.InvokeScript("plain", null));
            Assert.Contains("but script is not of that type", error.Message);
        }

        [Fact]
        public void AddAssemblyLetsScriptsDeriveFromSystemScript()
        {
            this.Write("derived.cs", "public class derived : TeltaLia.SystemScript { }");
            Scripter scripter = new Scripter();
            // Without this reference the derived class could not resolve TeltaLia.SystemScript.
            scripter.AddAssembly(typeof(TeltaLia.SystemScript).Assembly.Location);
            scripter.LoadScripts(false, this.directory);

            Assert.IsAssignableFrom<TeltaLia.SystemScript>(scripter.InvokeScript("derived", null));
        }
    }
}
