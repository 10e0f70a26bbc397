/*
 * Wraps one configuration option so it can be bound and listed, with its label as display text.
 */
using Garriria.RevitPlugin.Model.Rules.Configuration;

namespace Garriria.RevitPlugin.ViewModel.Rules
{
    internal class OptionViewModel : ViewModelBase
    {
        private IOption option;

        internal OptionViewModel(IOption option)
        {
            this.option = option;
        }

        public IOption Option
        {
            get => option;
            set
            {
                if (option == value)
                    return;

                option = value;
                OnPropertyChanged("Option");
            }
        }
        /// <summary>
        /// Throws if the option or its label is null.
        /// </summary>
        public override string ToString()
        {
            return option.Label.ToString();
        }
    }


}
