/*
 * Writes a source value into a property of a UI element by reflection, in one-way mode only. The
 * binding machinery calls SyncTargetValue with each new value; it reads the old value, lets an
 * optional handler see both when they differ, then sets the property and invalidates the element
 * so it redraws. Validation is off, so PropertyBinding does not hand this target errors from
 * writing the source.
 */
namespace SELVEREN.CFMvvm.Resco
{
    using System;
    using System.Reflection;
    using global::Resco.UIElements;
    using SELVEREN.CFMvvm.Binding;

    /// <summary>
    /// A one way binding target writing a property of a <see cref="UIElement"/> by reflection.
    /// </summary>
    /// <typeparam name="T">The type of the property.</typeparam>
    public class UIPropertyBindingTarget<T> : PropertyBindingTarget<T>
    {
        private readonly UIElement _element;
        private readonly PropertyInfo _propertyInfo;
        private readonly Action<object, UIPropertyBindingChangedEventArgs<T>> _valueChangedHandler;

        public UIPropertyBindingTarget(UIElement element, string targetProperty)
            : this(element, targetProperty, null)
        {
        }

        /// <param name="element">The element.</param>
        /// <param name="targetProperty">The element's property to write.</param>
        /// <param name="valueChangedHandler">Called with the old and new value before the property changes.</param>
        public UIPropertyBindingTarget(
            [ValidatedNotNull] UIElement element,
            string targetProperty,
            Action<object, UIPropertyBindingChangedEventArgs<T>> valueChangedHandler)
            : base(BindingMode.OneWay, false)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (targetProperty == null)
            {
                throw new ArgumentNullException("targetProperty");
            }

            // Looked up once, on the element's runtime type, so a property declared only on a
            // subclass of UIElement is still found.
            this._propertyInfo = element.GetType().GetProperty(targetProperty);
            if (this._propertyInfo == null)
            {
                throw new ArgumentException("The property does not exist on the element.", "targetProperty");
            }

            this._element = element;
            this._valueChangedHandler = valueChangedHandler;
        }

        /// <summary>
        /// Left empty: this target is built with validation off.
        /// </summary>
        public override void HandleValidationError(string validationError)
        {
        }

        protected override T GetCurrentTargetValue()
        {
            // Throws InvalidCastException if the property's value cannot be cast or unboxed to T.
            return (T)this._propertyInfo.GetValue(this._element, null);
        }

        protected override void SyncTargetValue(T value)
        {
            T oldValue = this.GetCurrentTargetValue();
            // The handler runs only on a real change: Equals(3, 3) skips it, yet the property is
            // still written and the element still invalidated below.
            if (this._valueChangedHandler != null && !Equals(oldValue, value))
            {
                this._valueChangedHandler(this._element, new UIPropertyBindingChangedEventArgs<T>(oldValue, value));
            }

            this._propertyInfo.SetValue(this._element, value, null);
            // Asks the element to redraw so the new value shows.
            this._element.Invalidate();
        }
    }

    public class UIPropertyBindingChangedEventArgs<T> : EventArgs
    {
        public UIPropertyBindingChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}
