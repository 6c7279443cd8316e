/*
 * Holds one process-wide registry from an interface type to a single shared object; the
 * constructor registers one EncoderSettings under IEncoderSettings.
 */
using System;
using System.Collections.Generic;
using Helium.Abstractions.Interfaces;
using HeliumAudioConverter.Classes;

namespace HeliumAudioConverter.Bootstrapper
{
    public class ServiceLocator
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        private ServiceLocator()
        {
            _services[typeof(IEncoderSettings)] = new EncoderSettings();
        }

        public static ServiceLocator Instance { get; } = new ServiceLocator();

        public T Resolve<T>()
        {
            // An unregistered type throws from the dictionary lookup instead of returning null.
            return (T)_services[typeof(T)];
        }
    }
}
