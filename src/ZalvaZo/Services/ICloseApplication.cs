namespace ZalvaZo.Services
{
    public interface ICloseApplication
    {
        /// <summary>
        /// Resolved through DependencyService; the phone stub registers its own.
        /// </summary>
        void closeApplication();
    }
}
