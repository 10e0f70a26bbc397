/*
 * Base view model with a change-notified title and a close command that raises CloseRequested for
 * whoever subscribes.
 */
using Garriria.RevitPlugin.MVVM;
using System;
using System.Windows;
using System.Windows.Input;

namespace Garriria.RevitPlugin.ViewModel
{
    internal class ViewModelBase : Observable
    {
        private string title;
        private RelayCommand commandClose;

        public ViewModelBase(string title)
        {
            this.title = title;
        }

        public ViewModelBase() : this(string.Empty) { }

        public event EventHandler CloseRequested;
        protected virtual void OnCloseRequested()
        {
            // Copying the delegate to a local keeps the call safe if the last handler unsubscribes
            // between the null check and the call.
            EventHandler handler = this.CloseRequested;
            if (handler != null)
                handler(this, new EventArgs());
        }

        public string Title
        {
            get { return this.title; }
            protected set
            {
                // An equal value returns early, so no change notifications fire.
                if (string.Equals(this.title, value))
                    return;
                this.OnPropertyChanging(() => this.Title);
                this.title = value;
                this.OnPropertyChanged(() => this.Title);
            }
        }

        public ICommand CommandClose
        {
            // Created on first access and cached afterwards; it can always execute.
            get { return commandClose ?? (commandClose = new RelayCommand(X => OnCloseRequested(), X => true)); }
        }
    }
}
