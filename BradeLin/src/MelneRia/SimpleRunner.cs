namespace MelneRia
{
    /// <summary>
    /// Simple background processor
    /// </summary>
    public delegate void SimpleRunnerDelegate();
}
