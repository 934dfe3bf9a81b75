/*
 * Binding target for a TextBox's Text. TextChanged pushes the text into the binding through
 * SetValueFromTarget, SyncTargetValue writes values back to the box, and DetachBinding
 * unsubscribes. Validation errors go to an optional callback.
 */
using System;
using System.Windows.Forms;
using SELVEREN.CFMvvm.Binding;

namespace SELVEREN.CFX.Binding.Providers
{
	public class TextBoxPropertyBindingTarget : PropertyBindingTarget<string>
	{
		private readonly TextBox _textBox;
		private readonly Action<string> _validationErrorAction;

		public TextBoxPropertyBindingTarget(TextBox textBox, BindingMode bindingMode) : this(textBox, null, bindingMode)
		{
		}

		public TextBoxPropertyBindingTarget(TextBox textBox, Action<string> validationErrorAction, BindingMode bindingMode)
			: base(bindingMode, validationErrorAction != null)
		{
			if (textBox == null)
				throw new ArgumentNullException("textBox");

			this._textBox = textBox;
			this._validationErrorAction = validationErrorAction;
			// Subscribing in the constructor keeps each instance hooked to the TextBox until
			// DetachBinding is called.
			_textBox.TextChanged += OnTextBoxTextChanged;
		}

		private void OnTextBoxTextChanged(object sender, EventArgs e)
		{
			SetValueFromTarget(_textBox.Text);
		}

		public override void HandleValidationError(string validationError)
		{
			if (_validationErrorAction != null)
				_validationErrorAction(validationError);
		}

		public override void DetachBinding()
		{
			_textBox.TextChanged -= OnTextBoxTextChanged;
		}

		protected override void SyncTargetValue(string value)
		{
			// Setting a different Text raises TextChanged, which calls SetValueFromTarget with the
			// value just written.
			_textBox.Text = value;
		}

		protected override string GetCurrentTargetValue()
		{
			return _textBox.Text;
		}
	}
}
