/*
 * Built only through two factories since the constructor is private: DontShowHelp leaves
 * HelpFileName null, ShowHelp stores the given file name.
 */
namespace Evvovik.Api.Common.V2.Shell
{
    public sealed class HelpInfo
    {
        public static HelpInfo DontShowHelp()
        {
            return new HelpInfo();
        }

        public static HelpInfo ShowHelp(string helpFileName)
        {
            return new HelpInfo(helpFileName);
        }

        private HelpInfo(string helpFileName = null)
        {
            HelpFileName = helpFileName;
        }

        public string HelpFileName { get; private set; }
    }
}
