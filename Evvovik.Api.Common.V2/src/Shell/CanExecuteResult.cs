/*
 * Tells whether a command may run, with a requery setting that defaults to RequeryTimeSpan.Never
 * when none is given.
 */
namespace Evvovik.Api.Common.V2.Shell
{
    public class CanExecuteResult
    {
        public CanExecuteResult(bool canExecute, RequeryTimeSpan requeryTimeSpan = RequeryTimeSpan.Never)
        {
            CanExecute = canExecute;
            RequeryTimeSpan = requeryTimeSpan;
        }

        public bool CanExecute { get; private set; }

        public RequeryTimeSpan RequeryTimeSpan { get; private set; }
    }
}
