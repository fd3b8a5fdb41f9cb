// Stand-in for Prism's container abstractions and a small container behind them (Prism and its
// container packages are not served by any registry here). It registers types, instances, singletons
// and the views that navigation and dialogs find by name, builds classes through their largest public
// constructor, and serves CommonServiceLocator for the code that resolves through ServiceLocator.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type, string name = null);

        bool IsRegistered(Type type);

        Type GetViewModelType(string viewName);

        object CreateView(string viewName, object viewModel);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance<T>(T instance, string name = null);

        IContainerRegistry Register<TFrom, TTo>(string name = null) where TTo : TFrom;

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null);

        IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null);
    }

    public class Container : ServiceLocatorImplBase, IContainerRegistry, IContainerProvider
    {
        private readonly Dictionary<(Type, string), Func<object>> _registrations = new Dictionary<(Type, string), Func<object>>();
        private readonly Dictionary<string, (Type View, Type ViewModel)> _views = new Dictionary<string, (Type, Type)>();

        public Container()
        {
            RegisterInstance<IContainerProvider>(this);
            RegisterInstance<IContainerRegistry>(this);
        }

        public IContainerRegistry RegisterInstance<T>(T instance, string name = null)
        {
            _registrations[(typeof(T), name)] = () => instance;
            return this;
        }

        public IContainerRegistry Register<TFrom, TTo>(string name = null) where TTo : TFrom
        {
            _registrations[(typeof(TFrom), name)] = () => Construct(typeof(TTo));
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            var instance = new Lazy<object>(() => Construct(typeof(TTo)));
            _registrations[(typeof(TFrom), null)] = () => instance.Value;
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) => RegisterView<TView, TViewModel>(name);

        public IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null) => RegisterView<TView, TViewModel>(name);

        public object Resolve(Type type, string name = null)
        {
            if (_registrations.TryGetValue((type, name), out var factory))
            {
                return factory();
            }

            if (name == null && type.IsClass && !type.IsAbstract)
            {
                return Construct(type);
            }

            throw new InvalidOperationException($"Nothing is registered for {type.Name} {name}".TrimEnd());
        }

        public bool IsRegistered(Type type) => _registrations.ContainsKey((type, null));

        public Type GetViewModelType(string viewName) => _views.TryGetValue(viewName, out var view)
            ? view.ViewModel
            : throw new InvalidOperationException($"No view is registered as {viewName}");

        /// <summary>
        /// Makes the view registered under the name and binds it to the view model through its
        /// DataContext, where it has one.
        /// </summary>
        public object CreateView(string viewName, object viewModel)
        {
            var view = Activator.CreateInstance(_views[viewName].View);
            view.GetType().GetProperty("DataContext")?.SetValue(view, viewModel);
            return view;
        }

        protected override object DoGetInstance(Type serviceType, string key) => Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) =>
            _registrations.Where(r => r.Key.Item1 == serviceType).Select(r => r.Value()).ToList();

        private IContainerRegistry RegisterView<TView, TViewModel>(string name)
        {
            _views[name ?? typeof(TView).Name] = (typeof(TView), typeof(TViewModel));
            return this;
        }

        private object Construct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void OnInitialized(IContainerProvider containerProvider);

        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
