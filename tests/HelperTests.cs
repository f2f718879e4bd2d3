/*
 * Tests the plug-in's two helpers directly: moving one folder to the front of PATH once, and
 * starting a program to get its exit code. The attribute below turns off parallel runs for every
 * test class in this assembly, because the tests change PATH, the console, environment variables
 * and shared command settings.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExportAlias2027.Tests
{
    public class HelperTests
    {
        public HelperTests()
        {
            // The helpers are types in the plug-in's assembly, so it is loaded first, as the
            // command tests do.
            CommandTests.LoadPlugIn();
        }

        [Fact]
        public void RepositionPathToFrontRefusesAnEmptyPath()
        {
            Assert.Throws<ArgumentException>(() => EnvPathHelper.RepositionPathToFront(" "));
        }

        [Theory]
        [InlineData("/opt/alias::/usr/bin", "/opt/alias::/usr/bin")] // already first: PATH is left alone
        [InlineData("/usr/bin::/opt/alias:/bin:/opt/alias", "/opt/alias:/usr/bin:/bin")] // moved once, blanks dropped
        [InlineData("/Opt/Alias:/usr/bin", "/opt/alias:/Opt/Alias:/usr/bin")] // case differs: another folder on Linux
        public void RepositionPathToFrontPutsTheFolderFirstOnce(string path, string expected)
        {
            // PATH belongs to the whole process, so it is put back in finally, even when the
            // assertion fails.
            var saved = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", path);
            try
            {
                EnvPathHelper.RepositionPathToFront("/opt/alias");
                Assert.Equal(expected, Environment.GetEnvironmentVariable("PATH"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", saved);
            }
        }

        [Fact]
        public void RunDSAnswersMinusOneWhenNothingCanBeStarted()
        {
            // Both an empty program name and a missing file give -1 instead of throwing.
            Assert.Equal(-1, ProcessHelper.RunDS("", "a.3dm b.wire"));
            Assert.Equal(-1, ProcessHelper.RunDS("/nonexistent/3DMToAl_2027.exe", "a.3dm b.wire"));
        }

        [Fact]
        public void RunDSAnswersTheProgramsExitCode()
        {
            Assert.Equal(3, ProcessHelper.RunDS("/bin/sh", "-c \"exit 3\""));
        }
    }
}
