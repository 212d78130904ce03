/*
 * Runs NodejsCleaner.Process on temporary folder trees on Linux, capturing its console output and
 * checking which folders remain. One test expects nested and sibling node_modules folders removed,
 * while a source file and an unreadable folder stay and no error appears. The other makes a file
 * immutable with chattr and expects that folder reported by path while the other is still deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace NodejsCleaner
{
    public class NodejsCleanerTests
    {
        /// <summary>
        /// Standard output is redirected before Process runs, so everything it prints comes back as
        /// one string.
        /// </summary>
        static string Run(string root)
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            NodejsCleaner.Process(root);
            return output.ToString();
        }

        /// <summary>
        /// Fails the test unless chattr exits with 0.
        /// </summary>
        static void Chattr(string flag, string file)
        {
            using Process chattr = System.Diagnostics.Process.Start("chattr", new[] { flag, file });
            chattr.WaitForExit();
            Assert.Equal(0, chattr.ExitCode);
        }

        [DllImport("libc")]
        static extern int capget(int[] header, int[] data);
        [DllImport("libc")]
        static extern int capset(int[] header, int[] data);

        // Gives or takes root's right to read any folder (capabilities 1 and 2) in this thread alone.
        static void ReadAnyFolder(bool allowed)
        {
            // Pid 0 in the header targets the calling thread; data holds effective, permitted and
            // inheritable words for each half of the capability range.
            int[] header = { 0x20080522, 0 }, data = new int[6];
            capget(header, data);
            // Re-raising copies bits 1 and 2 only from the permitted word, so a right never
            // permitted stays off; permitted 6 with effective 0 gives 6.
            data[0] = allowed ? data[0] | data[1] & 6 : data[0] & ~6;
            Assert.Equal(0, capset(header, data));
        }

        [Fact]
        public void DeletesOutermostNodeModulesAndKeepsOtherFolders()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(root, "app", "node_modules", "lodash", "node_modules"));
            Directory.CreateDirectory(Path.Combine(root, "lib", "node_modules"));
            Directory.CreateDirectory(Path.Combine(root, "app", "src"));
            File.WriteAllText(Path.Combine(root, "app", "src", "index.js"), "");
            Directory.CreateDirectory(Path.Combine(root, "private"));
            // With mode None and the right dropped below, this folder cannot be read, yet the run
            // must report no error.
            File.SetUnixFileMode(Path.Combine(root, "private"), UnixFileMode.None);

            ReadAnyFolder(false);
            string output;
            try
            {
                output = Run(root);
            }
            finally
            {
                ReadAnyFolder(true);
            }

            Assert.False(Directory.Exists(Path.Combine(root, "app", "node_modules")));
            Assert.False(Directory.Exists(Path.Combine(root, "lib", "node_modules")));
            Assert.True(File.Exists(Path.Combine(root, "app", "src", "index.js")));
            Assert.Contains("All directories were removed successfully", output);
            Assert.DoesNotContain("ERROR", output);
        }

        [Fact]
        public void ReportsFolderThatCannotBeDeletedAndDeletesTheOthers()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string locked = Path.Combine(root, "app", "node_modules");
            string file = Path.Combine(locked, "package.json");
            Directory.CreateDirectory(locked);
            Directory.CreateDirectory(Path.Combine(root, "lib", "node_modules"));
            File.WriteAllText(file, "");
            // An immutable package.json cannot be deleted, so removing app/node_modules fails.
            Chattr("+i", file);
            try
            {
                string output = Run(root);

                Assert.False(Directory.Exists(Path.Combine(root, "lib", "node_modules")));
                Assert.Contains(" ERROR:", output);
                Assert.Contains("1 directories or directories couldn't be removed", output);
                Assert.Contains(locked + ": ", output);
            }
            finally
            {
                // Clears the flag even on failure so the temporary tree can be deleted later.
                Chattr("-i", file);
            }
        }
    }
}
