/*
 * Runs requests depth-first: the follow-ups of a request are run at once through a nested Execute,
 * before the next request of the same batch. RequestExecuting lets subscribers veto a request.
 * RequestExecuted fires when a request returns, and RequestExecutedAll fires after its whole tree
 * of follow-ups has finished. Failures are wrapped once in ErrorRequestExecutedException, so the
 * request reported is the innermost one that failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneNor.Public;
using ZenneNor.CyleVel.Core.Util.DateTime;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class RecursiveRequestExecutor : IRequestExecutor 
    {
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
            var requestAdded = false;

            var synchronizationManager = IocContainer.Get<ISynchronizationManager>();

            try
            {
                var stopWatch = StopWatch.StartNew();

                foreach (var request in requests) 
                {
                    // Returns true while stopping, which also ends every enclosing nested call's
                    // loop as it reaches its next request.
                    if (synchronizationManager.IsStopping)
                        return true;

                    processingRequest = request;

                    Logger.Info($"Executing Request {request}");
                    
                    OnRequestExecuting(request, out bool abort);

                    if (!abort) {
                        var resultingRequests = request.Execute();
                        
                        OnRequestExecuted(request, resultingRequests);

                        Logger.Info($"Request {request} executed");

                        // Null or empty results start no nested run, but RequestExecutedAll still
                        // fires with them. Example: A returns [C] and B returns nothing; the run
                        // order is A, C, B, and RequestExecutedAll fires for C, then A, then B.
                        if (resultingRequests != null && resultingRequests.Count > 0) {
                            requestAdded = true;
                            Execute(resultingRequests.ToArray());
                        }
                        OnRequestExecutedAll(request, resultingRequests);
                    }
                }

                stopWatch.Stop();

                // True only if some request at this level produced follow-ups; the value returned
                // by nested calls is not used.
                return requestAdded;
            } 
            catch (Exception ex) 
            {
                // An exception already wrapped by a nested call is rethrown as it is, keeping the
                // deeper failing request and its stack, instead of being wrapped again with the
                // outer request.
                if (ex is ErrorRequestExecutedException)
                {
                    throw;
                }

                throw new ErrorRequestExecutedException(processingRequest, ex);
            }
        }
    }
}
