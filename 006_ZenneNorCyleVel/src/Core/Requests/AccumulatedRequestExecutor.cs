/*
 * Runs a batch of requests in order, breadth-first: follow-up requests returned by the batch are
 * collected into one list. Only after the whole batch has run is that list optimized and run as
 * the next batch through a recursive call. Subscribers can veto a request through RequestExecuting
 * and hear about each finished one through RequestExecuted and RequestExecutedAll. Any exception
 * leaves as ErrorRequestExecutedException carrying the request that was being processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneNor.Public;
using ZenneNor.CyleVel.Core.Util.DateTime;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class AccumulatedRequestExecutor : IRequestExecutor
    {
        /// <summary>
        /// With no subscribers abort is false. With subscribers, every handler gets the same args
        /// object, so the Abort value left on it after all handlers have run decides.
        /// </summary>
        protected virtual void OnRequestExecuting(IRequest request, out Boolean abort) 
        {
            var handler = RequestExecuting;
            if (handler != null) 
            {
                var requestEventArgs = new RequestEventArgs { Request = request };
                handler(this, requestEventArgs);

                abort = requestEventArgs.Abort;
            }
            else 
            {
                abort = false;
            }
        }

        protected virtual void OnRequestExecuted(IRequest request, IList<IRequest> resultingRequests) 
        {
            var handler = RequestExecuted;
            handler?.Invoke(this, new RequestEventArgs { Request = request, ResultingRequests = resultingRequests });
        }

        protected virtual void OnRequestExecutedAll(IRequest request, IList<IRequest> resultingRequests)
        {
            var handler = RequestExecutedAll;
            handler?.Invoke(this, new RequestEventArgs { Request = request, ResultingRequests = resultingRequests });
        }

        public event RequestQueueEventHandler RequestExecuting;

        public event RequestQueueEventHandler RequestExecuted;

        public event RequestQueueEventHandler RequestExecutedAll;

        public Boolean Execute(params IRequest[] requests) 
        {
            IRequest processingRequest = null;
            Boolean requestAdded = false;
            try {
                var resultingRequests = new List<IRequest>();

                var stopWatch = StopWatch.StartNew();

                var synchronizationManager = IocContainer.Get<ISynchronizationManager>();

                foreach (var request in requests) 
                {
                    // Returns true while stopping, even if nothing was added, and leaves the rest
                    // of the batch and the collected follow-ups unexecuted.
                    if (synchronizationManager.IsStopping)
                        return true;

                    var processingStopWatch = StopWatch.StartNew();

                    processingRequest = request;

                    Logger.Info($"Executing Request {request}");


                    var executionStopWatch = StopWatch.StartNew();
                    OnRequestExecuting(request, out bool abort);
                    executionStopWatch.Stop();

                    if (!abort) {

                        var results = request.Execute();
                        if (results != null)
                        {
                            resultingRequests.AddRange(results);
                        }

                        Logger.Info(string.Format("Request {0} executed", request));

                        OnRequestExecuted(request, results);

                        // Fires right after RequestExecuted with the same arguments, before any
                        // follow-up has run, because follow-ups wait for the next batch; results
                        // may be null here.
                        OnRequestExecutedAll(request, results);
                    }

                    processingStopWatch.Stop();
                }

                stopWatch.Stop();

                // Example: A returns [C] and B returns [D, E]; after A and B, Execute runs the
                // optimized [C, D, E], and this call returns true whatever the nested call
                // returns.
                if (resultingRequests.Any()) 
                {
                    requestAdded = true;
                    Execute(resultingRequests.Optimize().ToArray());
                }

                return requestAdded;
            } 
            catch (Exception ex) 
            {
                throw new ErrorRequestExecutedException(processingRequest, ex);
            }
        }
    }
}
