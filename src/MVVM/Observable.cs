/*
 * Base class that raises PropertyChanging and PropertyChanged notifications for derived view
 * models. Each event can be raised by property name, by prebuilt event args, or by a lambda that
 * names the property. The lambda forms pull out the member name and pass it to the by-name form.
 * The PropertyChanged overloads first call the overridable BeforePropertyChangedEvent hook,
 * whether or not anyone is subscribed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Serilog;

namespace Garriria.RevitPlugin.MVVM {
    internal class Observable : INotifyPropertyChanged, INotifyPropertyChanging {
        [field: NonSerialized]
        [Description("Raised when property is changed")]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        [Description("Raised when property is about to change")]
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// CallerMemberName fills in the name when this is called from a property setter, so a
        /// setter for Title raises a change for "Title".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string property = "") {
            BeforePropertyChangedEvent(property);
            // Copying the event to a local means that a handler removed on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            var localEvent = PropertyChanged;
            if (localEvent != null) {
                Debug.Assert(!string.IsNullOrEmpty(property));
                localEvent(this, new PropertyChangedEventArgs(property));
            }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
            if (e == null) {
                throw new ArgumentNullException("PropertyChangedEventArgs e");
            }
            BeforePropertyChangedEvent(e.PropertyName);
            var localEvent = PropertyChanged;
            if (localEvent != null) {
                Debug.Assert(!string.IsNullOrEmpty(e.PropertyName));
                localEvent(this, e);
            }
        }

        protected virtual void OnPropertyChanged<T>(
            Expression<Func<T>> propertyExpression
        ) {
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null) {
                throw new ArgumentException(
                    "'propertyExpression' should be a member expression"
                );
            }

            // For a lambda such as () => Title, the member's target is the instance, captured as a
            // constant; a static property has no target and fails here.
            if (!(memberExpression.Expression is ConstantExpression)) {
                throw new ArgumentException(
                    "'propertyExpression' body should be a constant expression"
                );
            }

            OnPropertyChanged(memberExpression.Member.Name);
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string property = "") {
            // Unlike OnPropertyChanged, an empty name here throws, rather than only asserting in
            // debug builds.
            if (string.IsNullOrEmpty(property)) {
                throw new ArgumentNullException("property");
            }
            var localevent = PropertyChanging;
            if (localevent != null) {
                Debug.Assert(!string.IsNullOrEmpty(property));
                localevent(this, new PropertyChangingEventArgs(property));
            }
        }

        protected virtual void OnPropertyChanging(PropertyChangingEventArgs e) {
            if (e == null) {
                throw new ArgumentNullException("PropertyChangingEventArgs e");
            }
            var localevent = PropertyChanging;
            if (localevent != null) {
                Debug.Assert(!string.IsNullOrEmpty(e.PropertyName));
                localevent(this, e);
            }
        }

        protected virtual void OnPropertyChanging<T>(
            Expression<Func<T>> propertyExpression
        ) {
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null) {
                throw new ArgumentException(
                    "'propertyExpression' should be a member expression"
                );
            }

            if (!(memberExpression.Expression is ConstantExpression)) {
                throw new ArgumentException(
                    "'propertyExpression' body should be a constant expression"
                );
            }

            OnPropertyChanging(memberExpression.Member.Name);
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol;
        /// it only reports a missing property.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        protected void CheckForInvalidPropertyName(string property) {
            var logger = ServiceLocator.Instance.Resolve <ILogger>();
            // TypeDescriptor looks the name up among the object's properties, so a misspelled name
            // passed to the raise methods shows up in the trace and the log.
            if (TypeDescriptor.GetProperties(this)[property] == null) {
                Trace.TraceError("property {0} not found on object {1} ", property,GetType());
                logger.Debug(string.Format("property {0} not found on object {1} ", property ,GetType()));
            }
        }
        
        /// <summary>
        /// Empty by default; an override runs before the PropertyChanged handlers for the same
        /// property.
        /// </summary>
        protected virtual void BeforePropertyChangedEvent(string property) {}
    }
}
