/*
 * Keeps a bounded history of executed requests for a WPF view. Events from the synchronization
 * manager are moved onto the Dispatcher before the collection changes, and they are subscribed
 * only at runtime.
 */
using System.Collections.ObjectModel;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.IoC;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class RequestHistoryViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        public ObservableCollection<IRequest> ExecutedRequests { get; set; }

        public RequestHistoryViewModel()
        {
            ExecutedRequests = new ObservableCollection<IRequest>();
            if(IsRuntimeMode())
            {
                IocContainer.Get<ISynchronizationManager>().RequestExecuted += RequestExecuted;
            }
        }

        private void RequestExecuted(object sender, RequestEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action<object, RequestEventArgs>(RequestExecuted), sender, args);
                return;
            }

            // Above 30 entries the history is emptied rather than trimmed: the 32nd request clears
            // the 31 stored and becomes the only entry.
            if (ExecutedRequests.Count > 30)
                ExecutedRequests.Clear();

            ExecutedRequests.Add(args.Request);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                IocContainer.Get<ISynchronizationManager>().RequestExecuted -= RequestExecuted;
            }
        }
    }
}
