/*
 * Asks for a name for a new element type, pre-filled with a suggestion. The name is accepted only
 * if it is not blank and matches no existing type name. Confirming passes the name to the callback
 * and requests close. When no type list is given, as with the parameterless constructor, a fixed
 * sample list and placeholder name are used.
 */
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Garriria.RevitPlugin.ViewModel.Selector
{
    internal class NewTypeViewmodel : ViewModelBase
    {
        private string newTypeName = string.Empty;
        private List<string>? usedTypeNames;
        private Action<string> onConfirm;

        public NewTypeViewmodel(string suggestedName, List<ElementType> existingTypes, Action<string> onConfirm) 
        {
            this.newTypeName = suggestedName;
            // With a null list this yields null, and the branch below then replaces it with sample
            // names.
            this.usedTypeNames = existingTypes?.Select(X => X.Name).ToList();
            this.onConfirm = onConfirm;
            if (existingTypes == null)
            {
                this.usedTypeNames = new List<string>() { "TypeA", "TypeB", "TypeTest" };
                this.newTypeName = "Testing Type Name";
            }
        }

        public NewTypeViewmodel() : this(string.Empty, null!, X => { }) { }

        public string TypeName
        {
            get => newTypeName;
            set
            {
                // Ordinal, case-sensitive comparison; Changing is raised before the value is
                // stored and Changed after.
                if (string.Equals(this.newTypeName, value))
                    return;
                OnPropertyChanging(() => TypeName);
                newTypeName = value;
                OnPropertyChanged(() => TypeName);
            }
        }

      

        private ICommand? commandConfirm;
        public ICommand CommandConfirm => commandConfirm ?? (commandConfirm = new RelayCommand(X =>
        {
            this.onConfirm.Invoke(this.newTypeName);
            OnCloseRequested();
        }, X => CanConfirm(X)));

        /// <summary>
        /// Matching is exact and case-sensitive: with "TypeA" existing, "TypeA" is rejected but
        /// "typea" is accepted. A whitespace-only name such as "  " is rejected.
        /// </summary>
        private bool CanConfirm(object x)
        {
            if (String.IsNullOrWhiteSpace(newTypeName)) return false;
            if (usedTypeNames!.Any(Z => string.Equals(Z, newTypeName))) return false;
            return true;
        }
    }
}
