/*
 * Holds one process-wide Windsor container in a static field and forwards each Resolve call to it.
 * Initialize must run before Container or any Resolve is used, or they throw
 * InvalidOperationException.
 */
using System;
using Castle.Windsor;

namespace DrariLin.Core.Util
{
    public class InitContainer
    {
        private static IWindsorContainer _container;

        public static IWindsorContainer Container
        {
            get
            {
                if(_container == null)
                {
                    throw new InvalidOperationException("The container has not been initialized!");
                }

                return _container;
            }
        }

        public static bool IsInitialized
        {
            get
            {
                return _container != null;
            }
        }

        /// <summary>
        /// Replaces any earlier container, and passing null returns the class to the uninitialized
        /// state.
        /// </summary>
        public static void Initialize(IWindsorContainer windsorContainer)
        {
            _container = windsorContainer;
        }

        public static object Resolve(Type serviceType)
        {
            return Container.Resolve(serviceType);
        }

        public static Object Resolve(Type serviceType, string serviceName)
        {
            // Windsor's overload takes the name first, then the service type.
            return Container.Resolve(serviceName, serviceType);
        }

        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        public static T Resolve<T>(string name)
        {
            return Container.Resolve<T>(name);
        }
    }
}
