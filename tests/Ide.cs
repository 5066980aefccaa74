using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Alrelia.SurroundSCM.VSIPAdapter.Tests
{
    /// <summary>
    /// A demo solution folder (Demo.sln, ProjA with A.cs and Sub/S.cs, ProjB with B.cs), an empty Surround SCM
    /// repository root and a home folder of its own (Mono keeps HKCU there), all in a new temporary folder.
    /// </summary>
    public sealed class Demo
    {
        /// <summary>
        /// Each Demo gets its own folder named from a new GUID, so tests running side by side never
        /// share a solution, repository or home.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "sscm-" + Guid.NewGuid().ToString("N"));

        public Demo()
        {
            Directory.CreateDirectory(Path.Combine(Root, "Demo", "ProjA", "Sub"));
            Directory.CreateDirectory(Path.Combine(Root, "Demo", "ProjB"));
            Directory.CreateDirectory(Repository);
            Directory.CreateDirectory(Home);
            File.WriteAllText(Path.Combine(Folder, "Demo.sln"), "");
            Write("ProjA/ProjA.csproj", "<Project/>\n");
            Write("ProjB/ProjB.csproj", "<Project/>\n");
            Write("ProjA/A.cs", "class A {}\n");
            Write("ProjA/Sub/S.cs", "class S {}\n");
            Write("ProjB/B.cs", "class B {}\n");
        }

        public string Folder => Path.Combine(Root, "Demo");
        public string Repository => Path.Combine(Root, "repo");
        public string Home => Path.Combine(Root, "home");

        public string PathOf(string item) => Path.Combine(Folder, item);

        public void Write(string item, string text) => File.WriteAllText(PathOf(item), text);

        public string Read(string item) => File.ReadAllText(PathOf(item));

        public bool IsReadOnly(string item) => (File.GetAttributes(PathOf(item)) & FileAttributes.ReadOnly) != 0;

        /// <summary>Answers the Surround SCM client would ask in its own dialogs.</summary>
        public void Answer(string key, string value) => File.AppendAllText(Path.Combine(Repository, "answers"), key + "=" + value + "\n");

        public Ide Start(params string[] options) => new Ide(this, options);
    }

    /// <summary>
    /// The stand-in IDE started as a user starts it, with the package, driven by typed commands.
    /// </summary>
    public sealed class Ide : IDisposable
    {
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);

        readonly Process _process;
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public Ide(Demo demo, string[] options)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The solution folder is quoted so a temporary path with spaces stays one argument.
            // Options are joined unquoted, so an option containing a space arrives as several
            // arguments.
            ProcessStartInfo info = new ProcessStartInfo("mono", "StandInIde.exe \"" + demo.Folder + "\" " + string.Join(" ", options))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Lets Mono find files whatever the case or separator used in a path.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["SSCM_REPO_ROOT"] = demo.Repository;
            // HOME points at the demo's own folder, so the HKCU options Mono keeps there belong to
            // this demo only, including those written by Option.
            info.EnvironmentVariables["HOME"] = demo.Home;
            _process = Process.Start(info);
            // The handlers are attached before reading begins, so no line is lost. A null Data
            // marks the end of the stream and is not queued.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) _lines.Add(e.Data); };
            // The prefix keeps error output from ever equalling "ready" or "ok", or starting with
            // "error: ".
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) _lines.Add("stderr: " + e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // The constructor blocks until the IDE prints "ready", and throws TimeoutException if
            // it never does.
            Transcript.AddRange(ReadUntil(line => line == "ready"));
        }

        /// <summary>Everything the IDE printed so far.</summary>
        public readonly List<string> Transcript = new List<string>();

        List<string> ReadUntil(Func<string, bool> last)
        {
            List<string> block = new List<string>();
            while (true)
            {
                string line;
                // Once the process has exited, only lines already buffered can arrive, so the wait
                // drops from 90 seconds to one.
                if (!_lines.TryTake(out line, _process.HasExited ? TimeSpan.FromSeconds(1) : Timeout))
                {
                    throw new TimeoutException("no answer from the stand-in IDE after:\n" + string.Join("\n", Transcript.Concat(block)));
                }
                block.Add(line);
                // The line that ends the block is kept in it, so End's caller can see "ok" or the
                // error.
                if (last(line))
                {
                    return block;
                }
            }
        }

        /// <summary>Types a command without waiting for its answer (it may open a modal dialog).</summary>
        public void Begin(string command)
        {
            Transcript.Add("> " + command);
            _process.StandardInput.WriteLine(command);
        }

        /// <summary>The lines the running command printed, up to its "ok" or "error: ...".</summary>
        public List<string> End()
        {
            List<string> block = ReadUntil(line => line == "ok" || line.StartsWith("error: "));
            Transcript.AddRange(block);
            return block;
        }

        /// <summary>Types a command and returns what it printed; fails on "error: ...".</summary>
        public List<string> Run(string command)
        {
            Begin(command);
            List<string> block = End();
            // The message is the whole transcript, so a failure shows every command and answer so
            // far.
            Assert.True(block.Last() == "ok", string.Join("\n", Transcript));
            return block;
        }

        /// <summary>Waits for the dialog with that title, as a person would, and clicks one of its buttons.</summary>
        public List<string> Click(string title, string button)
        {
            DateTime until = DateTime.Now + Timeout;
            // Each poll is itself a Run, so it relies on the IDE answering "dialogs" while a begun
            // command still waits on its modal dialog. Poll output is added to the transcript.
            while (!Run("dialogs").Any(line => line.Contains("\"" + title + "\"")))
            {
                Assert.True(DateTime.Now < until, "no dialog \"" + title + "\":\n" + string.Join("\n", Transcript));
                System.Threading.Thread.Sleep(200);
            }
            return Run("click \"" + button + "\"");
        }

        /// <summary>Runs a command that opens a dialog, answers it with a button and returns the command's lines.</summary>
        public List<string> RunAnswering(string command, string title, string button)
        {
            Begin(command);
            Click(title, button);
            return End();
        }

        /// <summary>The glyph and tooltip line of an item, as the "glyphs" command prints it.</summary>
        public string Glyph(string item)
        {
            // The trailing space keeps "ProjA" from matching "ProjA/A.cs". Single throws if no
            // line, or more than one line, matches.
            return Run("glyphs").Single(line => line.StartsWith(item + " "));
        }

        public List<string> Output() => Run("output");

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // Closing input also ends the IDE if it misses "quit". An IOException means the
                // pipe is already gone and the wait still follows.
                try
                {
                    Begin("quit");
                    _process.StandardInput.Close();
                }
                catch (IOException)
                {
                }
                // If the IDE has not exited within 30 seconds, it is killed so the test run cannot
                // hang.
                if (!_process.WaitForExit(30000))
                {
                    _process.Kill();
                }
            }
        }
    }

    /// <summary>Options the options page keeps, and typing into a dialog.</summary>
    public static class DemoExtensions
    {
        /// <summary>Stores a user option as the options page does (HKCU, which Mono keeps under HOME); read when the IDE starts.</summary>
        public static void Option(this Demo demo, string name, int value)
        {
            // The options are read when the IDE starts, so Option must be called before
            // Demo.Start.
            string folder = Path.Combine(demo.Home, ".mono", "registry", "CurrentUser", "software", "microsoft", "visualstudio", "8.0", "sourcecontrol", "surroundoptions");
            string file = Path.Combine(folder, "values.xml");
            Directory.CreateDirectory(folder);
            string values = File.Exists(file) ? File.ReadAllText(file) : "<values>\n</values>\n";
            // Each call inserts a new value before the closing tag. Calling twice with one name
            // adds a second element and does not replace the first.
            File.WriteAllText(file, values.Replace("</values>", "<value name=\"" + name + "\" type=\"int\">" + value + "</value>\n</values>"));
        }

        /// <summary>Waits for the dialog with that title and types the text into one of its text boxes.</summary>
        public static void Type(this Ide ide, string title, string box, string text)
        {
            DateTime until = DateTime.Now + TimeSpan.FromSeconds(90);
            while (!ide.Run("dialogs").Any(line => line.Contains("\"" + title + "\"")))
            {
                Assert.True(DateTime.Now < until, "no dialog \"" + title + "\":\n" + string.Join("\n", ide.Transcript));
                System.Threading.Thread.Sleep(200);
            }
            // The text is wrapped in double quotes, so it must not contain one itself.
            ide.Run("type " + box + " \"" + text + "\"");
        }
    }
}
