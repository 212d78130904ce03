using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NodejsCleaner
{
    public class NodejsCleanerTests
    {
        static string Run(string root)
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            NodejsCleaner.Process(root);
            return output.ToString();
        }

        static void Chattr(string flag, string file)
        {
            using Process chattr = System.Diagnostics.Process.Start("chattr", new[] { flag, file });
            chattr.WaitForExit();
            Assert.Equal(0, chattr.ExitCode);
        }

        [Fact]
        public void DeletesOutermostNodeModulesAndKeepsOtherFolders()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(root, "app", "node_modules", "lodash", "node_modules"));
            Directory.CreateDirectory(Path.Combine(root, "lib", "node_modules"));
            Directory.CreateDirectory(Path.Combine(root, "app", "src"));
            File.WriteAllText(Path.Combine(root, "app", "src", "index.js"), "");

            string output = Run(root);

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
                Chattr("-i", file);
            }
        }
    }
}
