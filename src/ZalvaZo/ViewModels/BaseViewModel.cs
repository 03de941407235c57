using ZalvaZo.HelperClasses;

namespace ZalvaZo.ViewModels
{
    public class BaseViewModel : Notify
    {
        private bool isBusy;
        /// <summary>
        /// Each set raises PropertyChanged, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value, nameof(IsBusy));
        }

        private string title;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value, nameof(Title));
        }
    }
}
