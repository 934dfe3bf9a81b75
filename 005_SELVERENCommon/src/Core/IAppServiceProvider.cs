/*
 * Looks up a service by type, either generically or through a Type.
 */
namespace SELVEREN.Common.Core
{
    using System;

	public interface IAppServiceProvider
    {
        T Get<T>();

        object Get(Type type);
    }
}
