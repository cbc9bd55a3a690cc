/*
 * Checks the built CRERegistrationURLUpdate program end to end: each test writes config texts made
 * by Config, starts the program through dotnet with a temporary working folder, then asserts on
 * the config file contents and the lines of the log. Run returns the folder and the log lines
 * together, so a test can inspect both.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CRERegistrationURLUpdate.Tests
{
    public class ProgramTests
    {
        const string Config64 = @"C:\Program Files\CRE.NET\CRE2004.exe.config";
        const string Config86 = @"C:\Program Files (x86)\CRE.NET\CRE2004.exe.config";

        /// <summary>
        /// A null url leaves out the registration entry. The "other" entry is always present, so
        /// tests can check that entries other than the registration one are left unchanged.
        /// </summary>
        static string Config(string url) =>
            "<configuration><appSettings>"
            + (url == null ? "" : "<add key=\"com.belmetix.registration\" value=\"" + url + "\" />")
            + "<add key=\"other\" value=\"http://localhost/other\" /></appSettings></configuration>";

        /// <summary>
        /// Runs the built program in a fresh folder holding the given files; returns the folder and the log's lines.
        /// </summary>
        static (string dir, string[] log) Run(params (string name, string text)[] files)
        {
            // Each call gets its own folder, so the two runs in one test do not share log files.
            string dir = Directory.CreateTempSubdirectory().FullName;
            foreach (var (name, text) in files)
                File.WriteAllText(Path.Combine(dir, name), text);
            string program = Path.Combine(AppContext.BaseDirectory, "CRERegistrationURLUpdate.dll");
            using (var process = Process.Start(new ProcessStartInfo("dotnet", program) { WorkingDirectory = dir }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            // Assert.Single fails if the run wrote no log file or more than one.
            return (dir, File.ReadAllLines(Assert.Single(Directory.GetFiles(dir, "Console.RegLog_*.txt"))));
        }

        [Fact]
        public void HttpUrlBecomesHttps()
        {
            var (dir, log) = Run((Config64, Config("http://localhost/reg")));
            string config = File.ReadAllText(Path.Combine(dir, Config64));
            Assert.Contains("value=\"https://localhost/reg\"", config);
            Assert.Contains("value=\"http://localhost/other\"", config);
            Assert.EndsWith("The URL is updated to https://localhost/reg", log[^1]);
        }

        [Fact]
        public void X86FileIsUsedOnlyWithoutThe64BitOne()
        {
            var (dir, _) = Run((Config86, Config("http://localhost/x86")));
            Assert.Contains("https://localhost/x86", File.ReadAllText(Path.Combine(dir, Config86)));

            (dir, _) = Run((Config64, Config("http://localhost/reg")), (Config86, Config("http://localhost/x86")));
            Assert.Contains("https://localhost/reg", File.ReadAllText(Path.Combine(dir, Config64)));
            // Comparing the whole text proves the x86 file was not rewritten at all.
            Assert.Equal(Config("http://localhost/x86"), File.ReadAllText(Path.Combine(dir, Config86)));
        }

        [Theory]
        [InlineData("https://localhost/reg", "The URL is already updated.")]
        [InlineData("ftp://localhost/reg", "Can't find the URL.")]
        [InlineData(null, "")] // no entry: the exception's message is logged
        public void OtherConfigsAreLeftAsTheyWere(string url, string message)
        {
            // Since EndsWith with an empty string is always true, the null case only checks that
            // the log has two lines.
            var (dir, log) = Run((Config64, Config(url)));
            Assert.Equal(Config(url), File.ReadAllText(Path.Combine(dir, Config64)));
            Assert.Equal(2, log.Length);
            Assert.EndsWith(message, log[1]);
        }

        [Fact]
        public void MissingFileIsLogged()
        {
            // Run with no files gives the program no config to find.
            Assert.EndsWith("The file does not exist.", Run().log[^1]);
        }
    }
}
