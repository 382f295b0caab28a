namespace GroundSchool.Core.Network
{
    /// <summary>Sent to the page as an int.</summary>
    public enum TaskStatus
    {
        Started,
        Progress,
        Completed,
        Error,
        Cancelled
    }

    /// <summary>Shows a background task's state; progressValue is 0..100, or -1 when unknown.</summary>
    public interface ITaskUI
    {
        void SetStatus(TaskStatus status, string text, float progressValue);
    }
}
