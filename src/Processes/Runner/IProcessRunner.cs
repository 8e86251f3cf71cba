/*
 * Runs a process with a parameter mapping string, reporting success as a bool and exposing an
 * error message.
 */
namespace EldaRo.Processes.Runner
{
    public interface IProcessRunner
    {
        /// <summary>
        /// 执行流程
        /// </summary>
        bool Run(CalrivexProcess poProcess, string pcParameterMappings);

        string ErrorMessage { get; }
    }
}
