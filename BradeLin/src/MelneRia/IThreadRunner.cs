namespace MelneRia
{
    /// <summary>
    /// Interface used for thread execution
    /// </summary>
    public interface IThreadRunner
    {
        /// <summary>
        /// Thread execution function
        /// </summary>
        void Run();
    }
}
