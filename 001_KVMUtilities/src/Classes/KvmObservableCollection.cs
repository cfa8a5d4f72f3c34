/*
 * Raises collection-change notifications per handler. A handler whose target belongs to a WPF
 * dispatcher on another thread is called through that dispatcher. Every other handler is called
 * directly with the original arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Threading;

namespace KVM.Utilities.Classes
{
    public class KvmObservableCollection<T> : ObservableCollection<T>
    {
        public KvmObservableCollection() : base()
        {
        }

        public KvmObservableCollection(List<T> list) : base(list)
        {
        }

        /// <summary>
        /// Overriding the event gives it a backing field here, which lets OnCollectionChanged walk
        /// its handlers one at a time.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var eh = CollectionChanged;
            if (eh != null)
            {
                Delegate[] dels = eh.GetInvocationList();
                for (int i = 0; i < dels.Length; i++)
                {
                    NotifyCollectionChangedEventHandler nh = (NotifyCollectionChangedEventHandler)dels[i];
                    DispatcherObject dispatcherObject = nh.Target as DispatcherObject;
                    if (dispatcherObject != null)
                    {
                        Dispatcher dispatcher = dispatcherObject.Dispatcher;
                        if (dispatcher != null && !dispatcher.CheckAccess())
                        {
                            // The call is posted asynchronously with Reset rather than e, because
                            // the original indices may be out of date by the time it runs. nh is
                            // declared per iteration, so each posted call reaches its own handler.
                            dispatcher.BeginInvoke(
                                (System.Action)(() => nh(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))),
                                DispatcherPriority.DataBind);
                            continue;
                        }
                    }
                    nh(this, e);
                }
            }
        }
    }
}
