// The product's IAppServiceProvider over the Ninject kernel: services are the kernel's bindings.
extern alias lib;
using System;
using Ninject;
using lib::SELVEREN.Common.Core;

namespace SELVEREN.GnssNav
{
    public class KernelServiceProvider : IAppServiceProvider
    {
        private readonly IKernel _kernel;

        public KernelServiceProvider(IKernel kernel)
        {
            _kernel = kernel;
        }

        public T Get<T>()
        {
            return _kernel.Get<T>();
        }

        public object Get(Type type)
        {
            return _kernel.Get(type);
        }
    }
}
