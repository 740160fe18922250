/*
 * Merges a second JSON object file into a first one in place and keeps a backup. With exactly two
 * arguments, Main reads both files as objects and merges the second into the first. It writes the
 * result to a ".New" file beside the first file, copies the first file to a ".Old" file, and then
 * copies the merged file over the first file. Any other argument count prints usage.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace AlmeZo.CALLEDOR.JSONMerger
{
    class Program
    {
        static void PrintHelp()
        {
            Console.WriteLine("The syntax of this command is:");
            Console.WriteLine("");
            Console.WriteLine("JSONMerger.NET.exe ");
            Console.WriteLine("    [The base JSON file path] ");
            Console.WriteLine("    [The JSON file path which want to be merged] ");
            Console.WriteLine("");
            Console.WriteLine("Ex:JSONMerger.NET.exe C:\\testdata\\A.json C:\\testdata\\B.json");
        }
        static void Main(string[] args)
        {
            // These bare names become paths in the first file's folder once that folder is known.
            string newfilename = "NotificationMapping.json.New";
            string oldfilename = "NotificationMapping.json.Old";

            if (args.Length == 2)
            {
                string fileOne = args[0];
                string fileTwo = args[1];

                try
                {
                    string parentPath = Path.GetDirectoryName(fileOne);
                    Console.WriteLine(string.Format("parentPath='{0}'", parentPath));
                    newfilename = Path.Combine(parentPath, newfilename);
                    oldfilename = Path.Combine(parentPath, oldfilename);
                

                    JObject o1 = null;
                    using (StreamReader file = File.OpenText(fileOne))
                    using (JsonTextReader reader = new JsonTextReader(file))
                    {
                        // If the top-level JSON is an array or a plain value, this cast throws,
                        // the catch prints it, and no file is written.
                        o1 = (JObject)JToken.ReadFrom(reader);
                    }

                    JObject o2 = null;
                    using (StreamReader file = File.OpenText(fileTwo))
                    using (JsonTextReader reader = new JsonTextReader(file))
                    {
                        o2 = (JObject)JToken.ReadFrom(reader);
                    }

                    if (o1 != null && o2 != null)
                    {
                        Console.WriteLine("Merging");
                        // Properties from o2 are added or replace o1's values. Under Union, array
                        // items from o2 not already present are appended, so [1,2] merged with
                        // [2,3] gives [1,2,3].
                        o1.Merge(o2, new JsonMergeSettings
                        {
                            MergeArrayHandling = MergeArrayHandling.Union
                        });

                        using (StreamWriter file = File.CreateText(newfilename))
                        using (JsonTextWriter writer = new JsonTextWriter(file))
                        {
                            o1.WriteTo(writer);
                        }
                        Console.WriteLine(string.Format("Copy {0} to {1}", fileOne, oldfilename));
                        // The backup is taken before the overwrite below, so the unmerged content
                        // survives. Passing true replaces any earlier .Old file.
                        File.Copy(fileOne, oldfilename, true);
                        Console.WriteLine(string.Format("Copy {0} to {1}", newfilename, fileOne));
                        File.Copy(newfilename, fileOne, true);
                    }

                }
                catch (Exception e)
                {
                    // Every failure ends here with its text printed, and Main returns normally.
                    Console.WriteLine(e.ToString());
                }
            }
            else {
                PrintHelp();
            }

        }
    }
}
