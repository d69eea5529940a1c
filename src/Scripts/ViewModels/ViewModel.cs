/*
 * Generic base for view models. The first instance of each type T registers with the Peppermint
 * binding manager under T's full name, and later instances are not added while that source exists.
 * Each instance asks to be removed when finalised, and Destroy logs a warning unless a subclass
 * overrides it.
 */
using Peppermint.DataBinding;
using BraviLor.Scripts.ViewModels;
using UnityEngine;

namespace BraviLor.Scripts.ViewModels
{
    public class ViewModel<T> : BindableObject, IViewModel
    {
        protected ViewModel()
        {
            string typeName = typeof(T).FullName;
            if (BindingManager.Instance.GetSource(typeName) == null)
            {
                BindingManager.Instance.AddSource(this, typeName);
            }
        }
        
        ~ViewModel()
        {
            BindingManager.Instance.RemoveSource(this);
        }

        public virtual void Destroy()
        {
            Debug.LogWarning($"Destroy method of {typeof(T).Name} is not implemented!");
        }
    }
}
