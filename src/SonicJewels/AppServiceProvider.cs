namespace SonicJewels
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Type-keyed service registry holding one instance per type.
    /// </summary>
    public class AppServiceProvider : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// Adds a service object that creates the specified service type.
        public void AddService(Type serviceType, object service)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            // Rejects mismatched instances, so casting the result of GetService to the requested
            // type always succeeds.
            if (!serviceType.IsAssignableFrom(service.GetType()))
            {
                throw new ArgumentException("service does not match the specified serviceType");
            }

            // Registering the same type twice throws ArgumentException from Dictionary.Add.
            this.services.Add(serviceType, service);
        }

        /// Gets the service object of the specified type.
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // An unregistered type throws KeyNotFoundException; null is never returned.
            return this.services[serviceType];
        }

        /// Removes a service object that creates the specified service type.
        public void RemoveService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // Removing an unregistered type does nothing.
            this.services.Remove(serviceType);
        }
    }
}
