namespace Brimerel.Xcalibur.Service.Contracts.Acquisition
{
    /// <summary>
    /// Controls the instrument's acquisition queue.
    /// </summary>
    public interface IAcquisitionController
    {
        /// <summary>
        /// Resumes the acquisition queue.
        /// </summary>
        /// <param name="isUserRequest">Whether a user, rather than the workflow, asks for it.</param>
        void Resume(bool isUserRequest);

        /// <summary>
        /// Pauses the acquisition queue.
        /// </summary>
        void Pause();
    }
}
