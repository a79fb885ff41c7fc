using UnityEngine;

namespace Tracking4All
{
    public interface IAdapterSettings 
    {
        /// <summary>
        /// Both flags are getter-only, so adapters read them but cannot change them through this
        /// interface.
        /// </summary>
        public bool PerspectiveFlip { get; }
        public bool Mirror { get; }
    }

    public interface IRuntimeSetting<TYPE>
    {
        TYPE Value { get; }

        void Set(TYPE t);
    }

    public interface IRegisterableSettings 
    {
        void RegisterMenuSettings();
        void DeregisterMenuSettings();
    }

    public interface IDisposableData
    {
        void Dispose();
    }
}
