/*
 * Subscribes to a binding list's ListChanged event while holding the owner only through a weak
 * reference, so the subscription itself does not keep the owner alive. Each change is passed to
 * the handler along with the live owner. Once the owner has been collected, the next change
 * removes the subscription instead.
 */
using System;
using System.ComponentModel;

namespace Infragistics.Windows.Editors
{
    /// <summary>
    /// Enables weakly hooking the IBindingList.ListChanged.
    /// </summary>
    /// <typeparam name="TOwner">Type of the creating class instance.</typeparam>
    internal class WeakBindingListChangedHandler<TOwner> where TOwner : class
    {
        #region Member Variables

        /// <summary>
        /// Gets the owner as its first argument on each call, after it is resolved from the weak
        /// reference.
        /// </summary>
        private Action<TOwner, object, ListChangedEventArgs > _handler;
        private WeakReference _owner;
        private IBindingList _bindingList;
        #endregion Member Variables

        #region Constructor

        internal WeakBindingListChangedHandler(Action<TOwner, object,ListChangedEventArgs > handler, TOwner owner, IBindingList bindingList)
        {
            CoreUtilities.ValidateNotNull( bindingList );
            CoreUtilities.ValidateNotNull( handler );

            _owner = new WeakReference(owner);
            _bindingList = bindingList;
            _handler = handler;

            // The list now holds a strong reference to this object, but not to the owner.
            bindingList.ListChanged += OnListChanged;

        }

        #endregion Constructor

        #region Methods

        #region Private Methods

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            TOwner o = (TOwner)CoreUtilities.GetWeakReferenceTargetSafe(_owner);

            // When the owner is gone, the event is dropped without calling the handler.
            if (null != o)
                _handler(o, sender, e);
            else
                this.Unhook();
        }

        #endregion Private Methods

        #region Internal Methods

        internal void Unhook()
        {
             _bindingList.ListChanged -= OnListChanged;
        }

        #endregion Internal Methods

        #endregion Methods


    }
}
