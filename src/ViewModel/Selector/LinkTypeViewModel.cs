/*
 * Lets the user pick one element type from a supplied list. Confirming passes the chosen type to
 * the callback and then requests the view to close. Confirm is enabled only while a type is
 * selected.
 */
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Garriria.RevitPlugin.ViewModel.Selector
{
    internal class LinkTypeViewModel : ViewModelBase
    {

        private ICommand? commandConfirm;
        private Action<ElementType> onConfirm;
        private ObservableCollection<ElementType> availableTypes = new ObservableCollection<ElementType>();
        private ElementType? selectedType;
        private ReadOnlyObservableCollection<ElementType>? roTypes;

        public LinkTypeViewModel(List<ElementType> types, Action<ElementType> onConfirm)
        {
            // The caller's list is copied into a new collection, so later changes to that list are
            // not seen here.
            this.availableTypes = new ObservableCollection<ElementType>(types);
            this.onConfirm = onConfirm;
        }

        public ReadOnlyObservableCollection<ElementType> Types => roTypes ?? (roTypes = new ReadOnlyObservableCollection<ElementType>(availableTypes));

        public ElementType? SelectedType
        {
            get => selectedType;
            set
            {
                if (selectedType == value)
                    return;
                selectedType = value;
                // Notifies through the expression overload, so the property name follows renames.
                OnPropertyChanged(() => SelectedType);
            }
        }

        #region confirm
        /// <summary>
        /// CanConfirm blocks a null selection, which is why the callback receives selectedType with
        /// the null-forgiving operator.
        /// </summary>
        public ICommand CommandConfirm => commandConfirm ?? (commandConfirm = new RelayCommand(X =>
        {
            this.onConfirm.Invoke(this.selectedType!);
            OnCloseRequested();
        }, X => CanConfirm(X)));

        private bool CanConfirm(object x)
        {
            if (selectedType == null)
                return false;
            return true;
        }
        #endregion
    }
}
