namespace SELVEREN.CFMvvm.Resco
{
    using global::Resco.UIElements.Controls;
    using SELVEREN.CFMvvm.Binding;

    /// <summary>
    /// A base for the view-model of one control: its <see cref="UIControlBindingManager"/> tells it
    /// the hosting control and the form around it.
    /// </summary>
    public class ControlViewModel
    {
        public UIElementControl OwnerControl { get; set; }

        public BindingForm ParentForm { get; set; }
    }
}
