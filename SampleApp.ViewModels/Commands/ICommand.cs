namespace SampleApp.ViewModels.Commands
{
    /// <summary>
    /// A step that a processing layer queues on the model; MainWindow runs the queued steps on
    /// its worker thread after the chain.
    /// </summary>
    public interface ICommand
    {
        void Execute();
    }
}
