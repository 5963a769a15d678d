using Book25Module;
using PluginBase;
using System;

namespace Example
{
    // Does the host's part: shows the module and prints the hits of each query given on the command line.
    public static class Program
    {
        /// <summary>
        /// Each argument is one query, so with no arguments only the name, description and licence
        /// are printed.
        /// </summary>
        public static void Main(string[] args)
        {
            ModuleConfiguration module = new ModuleConfiguration();
            Console.WriteLine(ModuleConfiguration.GetName());
            Console.WriteLine(module.Description);
            Console.WriteLine(module.GetLicenceString());
            foreach (string query in args)
            {
                foreach (SearchHit hit in module.GetSearchHits(query))
                {
                    // The tab keeps description and URL apart on one line, the same form the tests
                    // compare.
                    Console.WriteLine(hit.Description + "\t" + hit.Url);
                }
            }
        }
    }
}
