/*
 * Deletes node_modules folders found anywhere under a root directory, taken from the first
 * command-line argument or else the current directory. Process gathers every match first, then
 * deletes each one recursively, logs progress to the console, collects failures and prints them
 * after a summary.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NodejsCleaner
{
    class NodejsCleaner
    {
        public static void Process(string rootDir)
        {
            // The whole list is built before anything is deleted, so nested matches appear in it
            // too; AttributesToSkip = 0 includes hidden and system folders, which the default
            // options skip.
            string[] dirs = Directory.GetDirectories(rootDir,"node_modules", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 });
            List<string> errors = new List<string>();
            foreach (string dir in dirs)
            {
                // Keeps only outermost folders: a path containing node_modules between separators lies inside
                // another match that is deleted itself. Matching "node_modules" at the root path's
                // own start is not caught.
                if( Path.GetFileName(dir).ToLower() == "node_modules" && !dir.Contains(Path.DirectorySeparatorChar + "node_modules" + Path.DirectorySeparatorChar) )
                {
                    // Each deletion has its own try, so one failure, such as a locked file, is
                    // recorded and the loop goes on.
                    try
                    {
                        Console.Write("Deleting {0} ...", dir);
                        Directory.Delete(dir, true);
                        Console.WriteLine("DONE");
                    }
                    catch(Exception ex)
                    {
                        // Ends the line left open by Console.Write before the error is printed.
                        Console.WriteLine();
                        Console.WriteLine(" ERROR: {0}", ex.Message);
                        errors.Add($"{dir}: {ex.Message}");
                    }
                }
            }
            Console.WriteLine(new string('-', 60));
            if( errors.Count == 0 )
            {
                Console.WriteLine("All directories were removed successfully");
            }
            else
            {
                Console.WriteLine("{0} directories or directories couldn't be removed", errors.Count);
                Console.WriteLine(new string('-', 60));
                foreach( string error in errors )
                {
                    Console.WriteLine(error);
                }
            }
        }
        static void Main(string[] args)
        {
            if( args.Length != 0 )
            {
                Process(args[0]);
            }
            else
            {
                Process(Directory.GetCurrentDirectory());
            }
            // Waits for a key so the console window stays open to show the results.
            Console.ReadKey();
        }
    }
}
