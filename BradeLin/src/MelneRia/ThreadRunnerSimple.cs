/*
 * Adapts a SimpleRunnerDelegate to IThreadRunner so a plain delegate can be passed to
 * ThreadingUtils.RunAndWait. A null delegate makes Run do nothing.
 */
namespace MelneRia
{
    public class ThreadRunnerSimple : IThreadRunner
    {
        #region Construction

        public ThreadRunnerSimple(SimpleRunnerDelegate runner)
        {
            _runner = runner;
        }

        #endregion Construction

        #region Members

        private readonly SimpleRunnerDelegate _runner;

        #endregion Members

        #region IThreadRunner

        #region Methods

        void IThreadRunner.Run()
        {
            _runner?.Invoke();
        }

        #endregion Methods

        #endregion IThreadRunner
    }
}
