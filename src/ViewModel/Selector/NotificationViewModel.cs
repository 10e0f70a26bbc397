/*
 * Holds a single message for display, set in the constructor and only read afterwards.
 */
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.ViewModel.Selector
{
    internal class NotificationViewModel : ViewModelBase
    {
        public NotificationViewModel(string notificationMessage)
        {
            NotificationMessage = notificationMessage;
        }

        public string NotificationMessage { get; private set; }
    }
}
