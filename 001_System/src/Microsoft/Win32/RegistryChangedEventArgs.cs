/*
 * Carries the kind of registry change and the affected name to event handlers, both fixed at
 * construction.
 */
using System;

namespace Microsoft.Win32
{
	public class RegistryChangedEventArgs : EventArgs
	{
		public RegistryChangedEventArgs(RegistryChangeType registryChangeType, string name)
		{
			this.RegistryChangeType = registryChangeType;
			this.Name = name;
		}

		public string Name { get; private set; }

		public RegistryChangeType RegistryChangeType { get; private set; }
	}
}
