/*
 * Declares the three command-line switches that CommandLineParser maps onto properties, plus a
 * usage text. Main fills an instance from the arguments, and any switch not given keeps the
 * default set here.
 */
using CommandLine;
using CommandLine.Text;

namespace DiscoveryTool.CLI
{
    class Options
    {
        [Option('n', "noregistry", HelpText = "Prevent writing to registry. By default data is saved to registry.")]
        public bool DontWriteRegistry { get; set; }

        [Option('c', "noconsole", HelpText = "Prevent output to console.")]
        public bool Noconsole { get; set; }

        /// <summary>
        /// Main compares against this exact default text and replaces it with the working
        /// directory.
        /// </summary>
        [Option('p', "filepath", HelpText = "Optional directory where to save the xml output files. Default is current directory.")]
        public string FilePath { get; set; } = @".\";

        /// <summary>
        /// Parser.Default prints this same usage, with the errors, for --help and a bad option.
        /// </summary>
        public string GetUsage()
        {
            return HelpText.AutoBuild(new Parser(settings => settings.HelpWriter = null).ParseArguments<Options>(new[] { "--help" }));
        }
    }
}
