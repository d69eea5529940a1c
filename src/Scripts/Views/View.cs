/*
 * Base for data-bound views. Init takes a view model, or resolves one from IoC when the argument
 * is null, and sets it as the Source of a DataContext component. OnDestroy removes the bindings
 * and destroys the view model, so Init must run first.
 */
using System.Collections.Generic;
using Peppermint.DataBinding;
using BraviLor.Scripts.ViewModels;

namespace BraviLor.Scripts.Views
{
    public class View<T> : BindableMonoBehaviour where T: ViewModel<T>
    {
        private IDataContext _dataContext;
        protected List<IBinding> Bindings;
    
        public T ViewModel { get; private set; }
    
        /// <summary>
        /// Adds a DataContext component on first access and caches it.
        /// </summary>
        private IDataContext dataContext => _dataContext == null ? _dataContext = gameObject.AddComponent<DataContext>() : _dataContext;
    
        protected virtual void Init(T viewModel = null)
        {
            Bindings = new List<IBinding>();
            ViewModel = viewModel == null ? IoC.Resolve<T>() : viewModel;
            dataContext.Source = ViewModel;
        }

        protected virtual void OnDestroy()
        {
            Bindings.RemoveBinding(dataContext);
            ViewModel.Destroy();
        }

        protected virtual void CreateBindings()
        {
            Bindings.AddBinding(transform, out _dataContext);
        }
    }
}
