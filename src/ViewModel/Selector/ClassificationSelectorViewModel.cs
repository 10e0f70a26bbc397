/*
 * Holds one classification row with a fixed label, code and value, plus an editable target key and
 * enabled flag. Changing either editable property first calls the injected validate action with
 * this instance, then raises PropertyChanged. The validator reports back through SetError, which
 * raises ErrorsChanged for TargetPropertyKey only when the error state actually flips. GetErrors
 * then yields a localized mapping message for that property.
 */
using Garriria.RevitPlugin.Resources.Languages;
using System;
using System.Collections;
using System.ComponentModel;

namespace Garriria.RevitPlugin.ViewModel.Selector
{
    class ClassificationSelectorViewModel : MVVM.Observable, INotifyDataErrorInfo
    {
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        protected virtual void OnErrorsChanged(string propertyName)
        {
            var handler = ErrorsChanged;
            if (handler != null)
            {
                handler(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The validate action is stored but not called here, so a new instance starts without an
        /// error until a setter runs. It must be non-null before either setter is used.
        /// </summary>
        public ClassificationSelectorViewModel(string classificationLabel, string classificationCode, string classificationValue, string targetPropertyKey, bool enabled, Action<ClassificationSelectorViewModel> validate)
        {
            this.classificationLabel = classificationLabel;
            this.classificationValue = classificationValue;
            this.classificationCode = classificationCode;
            this.targetPropertyKey = targetPropertyKey;
            this.enabled = enabled;
            this.validate = validate;
        }

        readonly string classificationLabel;
        readonly string classificationCode;
        readonly string classificationValue;

        string targetPropertyKey;

        bool enabled;
        Action<ClassificationSelectorViewModel> validate;

        public string ClassificationLabel => classificationLabel;
        public string ClassificationCode => classificationCode;
        public string ClassificationValue => classificationValue;


        public string TargetPropertyKey
        {
            get { return targetPropertyKey; }
            set
            {
                targetPropertyKey = value;
                // Validating before notifying means the error state is already current when
                // PropertyChanged listeners run.
                ValidateTarget();
                OnPropertyChanged(nameof(TargetPropertyKey));
            }
        }
        public bool IsEnabled 
        {
            get { return enabled; }
            set
            {
                enabled = value;
                ValidateTarget();
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        void ValidateTarget()
        {
            validate(this);
        }
        bool hasErrors;
        string errorMessage;

        public void SetError(bool inError)
        {

            // These two early returns stop ErrorsChanged from firing when a validator re-applies
            // an unchanged state to every selector.
            if(hasErrors && inError)
            {
                // nothing to do - still error
                return;
            }

            if (!hasErrors && !inError)
            {
                // nothing to do - no error before or now
                return;
            }

            if (inError)
            {
                errorMessage = Resources.Languages.Resources.Error_MappingTarget;
                hasErrors = true;
                OnErrorsChanged(nameof(TargetPropertyKey));

            }
            else
            {
                errorMessage = null;
                hasErrors = false;
                OnErrorsChanged(nameof(TargetPropertyKey));

            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Any other property name, including null or empty, yields no errors. The message is
            // only set while hasErrors is true.
            if (string.Equals(propertyName, nameof(TargetPropertyKey)))
            {
                if (!string.IsNullOrEmpty(errorMessage))
                    yield return errorMessage;
            }
        }
        public bool HasErrors => hasErrors;
    }

    /// <summary>
    /// Plain data holder with settable Label and Target strings.
    /// </summary>
    public class ClassificationTarget
    {
        public string Label { get; set; }
        public string Target { get; set; }
    }
}
