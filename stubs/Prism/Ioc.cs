// Stand-in for Prism.Ioc and Prism.Unity (Prism is not served by the registry): registration and
// resolution handed on to the Unity container.
using System;
using Unity;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register<TFrom, TTo>() where TTo : TFrom;

        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        void RegisterSingleton<T>();

        /// <summary>Registers a view that regions navigate to by its class name.</summary>
        void RegisterForNavigation<TView>();

        /// <summary>Registers a view that the dialog service shows by its class name.</summary>
        void RegisterDialog<TView>();
    }

    public interface IContainerExtension : IContainerRegistry
    {
        T Resolve<T>();

        object Resolve(Type type);

        object Resolve(Type type, string name);
    }
}

namespace Prism.Unity
{
    using Prism.Ioc;

    internal class UnityContainerExtension : IContainerExtension
    {
        internal IUnityContainer Instance { get; } = new UnityContainer();

        public void Register<TFrom, TTo>() where TTo : TFrom => Instance.RegisterType<TFrom, TTo>();

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Instance.RegisterSingleton<TFrom, TTo>();

        public void RegisterSingleton<T>() => Instance.RegisterSingleton<T>();

        public void RegisterForNavigation<TView>() => Instance.RegisterType<object, TView>(typeof(TView).Name);

        public void RegisterDialog<TView>() => Instance.RegisterType<object, TView>(typeof(TView).Name);

        public T Resolve<T>() => Instance.Resolve<T>();

        public object Resolve(Type type) => Instance.Resolve(type);

        public object Resolve(Type type, string name) => Instance.Resolve(type, name);
    }
}
