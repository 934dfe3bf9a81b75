using System;

namespace SELVEREN.CFMvvm.Binding
{
	public interface IBinding
	{
	}

	public interface IDetachableBinding : IBinding
	{
		void DetachBinding();
	}

	/// <summary>
	/// An object that holds the binding manager for itself and the controls inside it.
	/// </summary>
	public interface IBindingHost
	{
		BindingManager BindingManager { get; }
	}

	/// <summary>
	/// Presents a manager registered on a control as that control's binding host.
	/// </summary>
	public class BindingHost : IBindingHost
	{
		public BindingHost(BindingManager bindingManager)
		{
			if (bindingManager == null)
				throw new ArgumentNullException("bindingManager");

			BindingManager = bindingManager;
		}

		public BindingManager BindingManager { get; private set; }
	}

	/// <summary>
	/// Converts between a target's value and a source property's value.
	/// </summary>
	public interface IValueConverter<TTarget, TSource>
	{
		TSource ToSource(TTarget value);

		TTarget FromSource(TSource value);
	}

	/// <summary>
	/// Tells code analysis that the method checks this parameter for null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class ValidatedNotNullAttribute : Attribute
	{
	}
}
