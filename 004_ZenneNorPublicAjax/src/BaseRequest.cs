using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;

namespace ZenneNor.Public.Ajax
{
    /// <summary>
    /// Provides basic features to process a ZenneNor AJAX request and get a typed response.
    /// </summary>
    /// <remarks>
    /// Inherit from this type to create request objects for the different AJAX modules. The inherited
    /// type is required to override <see cref="Method"/> and <see cref="RelativeURL"/> to
    /// specify the request's details. See the parameter concept information at <see cref="URLParameters"/> 
    /// </remarks>
    public abstract class BaseRequest<TResponse> : DefaultExecutorRequest, IAJAXRequest<TResponse>
        where TResponse : BaseResponse, new()
    {
        #region IAJAXRequest<TResponse> Members

        /// <summary>
        /// Returns the method to use for this request on the server.
        /// </summary>
        /// <returns>One of the values of the <see cref="RequestMethod"/> enumeration.</returns>
        public abstract RequestMethod Method { get; }

        /// <summary>
        /// Returns the relative URL to the requested resource on the Connector Server.
        /// </summary>
        /// <returns>A relative URL. Relative to the server's root URL.</returns>
        /// <example>
        /// <code>
        /// public abstract string RelativeURL
        /// {
        ///     <b>get { return "/ajax/login"; }</b> // this one applys to a login URL 
        ///     <b>get { return "/ajax/calendar"; }</b> // this one applys to a calendar module
        /// }
        /// </code>
        /// </example>
        public abstract string RelativeURL { get; }

        public IAsyncResult BeginGetResponse(Executor executor, AsyncCallback callback, object state)
        {
            return new GetResponseDelegate(GetResponse).BeginInvoke(executor, callback, state);
        }

        public IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            return BeginGetResponse(DefaultExecutor, callback, state);
        }

        public TResponse EndGetResponse(IAsyncResult result)
        {
            var delegateResult = (AsyncResult)result;
            var readerDelegate = (GetResponseDelegate)delegateResult.AsyncDelegate;
            return readerDelegate.EndInvoke(result);
        }

        private delegate TResponse GetResponseDelegate(Executor executor);

        public TResponse GetResponse()
        {
            return GetResponse(DefaultExecutor);
        }

        public TResponse GetResponse(Executor executor)
        {
            TResponse response = default(TResponse);

            response = executor.ExecuteRequest(this);
           
            if (response == null || response.HasErrors)
            {
                throw new OXException(response);
            }

            return response;
        }

        public async Task<TResponse> GetResponseAsync(CancellationToken ct)
        {
            return await GetResponseAsync(DefaultExecutor, ct);
        }

        public async Task<TResponse> GetResponseAsync(Executor executor, CancellationToken ct)
        {
            TResponse response = await executor.ExecuteRequestAsync(this, ct);

            if (response == null || response.HasErrors)
            {
                throw new OXException(response);
            }

            return response;
        }

        /// <summary>
        /// Returns a list of URL parameters for this request.
        /// </summary>
        /// <returns>A list of Parameter objects.</returns>
        /// <remarks>
        /// This information is build in concept of HTTP-GET requests, so the URLParameters will be
        /// mapped as alternating parameter names and values within this request.
        /// </remarks>
        /// <example>
        /// <code>
        /// public override List&lt;Parameter&gt; URLParameters
        /// {
        ///     get
        ///     {
        ///         List&lt;Parameter&gt; urlParams = new List&lt;Parameter&gt;();
        ///         urlParams.Add(new Parameter("action", action));
        ///         urlParams.Add(new Parameter("username", username));
        /// 
        ///         return urlParams;
        ///     }
        /// }
        /// </code>
        /// </example>
        public virtual List<Parameter> URLParameters
        {
            get { return null; }
        }

        /// <summary>
        /// Returns a list of post parameters for this request.
        /// </summary>
        /// <returns>A list of Parameter objects.</returns>
        /// <remarks>
        /// This information is build in concept of HTTP-POST requests, so the URLParameters will be
        /// mapped as alternating parameter names and values within this request.
        /// </remarks>
        /// <example>
        /// <code>
        /// public override List&lt;Parameter&gt; PostParameters
        /// {
        ///     get
        ///     {
        ///         List&lt;Parameter&gt; urlParams = new List&lt;Parameter&gt;();
        ///         urlParams.Add(new Parameter("action", action));
        ///         urlParams.Add(new Parameter("username", username));
        ///         
        ///         return urlParams;
        ///     }
        /// }
        /// </code>
        /// </example>
        public virtual List<Parameter> PostParameters
        {
            get { return null; }
        }

        /// <summary>
        /// Returns a list of binary data to post.
        /// </summary>
        /// <returns>A list of Byte arrays.</returns>
        /// <remarks>
        /// Overwrite this property if you want to upload binary data with your request. It is required to
        /// specify the RequestMethod.Post as request method. 
        /// </remarks>
        public virtual PostData PostData
        {
            get { return null; }
        }

        /// <summary>
        /// Returns a data to put.
        /// </summary>
        /// <returns>A string data.</returns>
        /// <remarks>
        /// Overwrite this property if you want to upload binary data with your request. It is required to
        /// specify the RequestMethod.Put as request method. 
        /// </remarks>
        public virtual string PutData
        {
            get { return null; }
        }

        /// <summary>
        /// Returns a stream to put.
        /// </summary>
        /// <returns>A stream.</returns>
        /// <remarks>
        /// Overwrite this property if you want to upload binary data with your request. It is required to
        /// specify the RequestMethod.PutStream as request method. 
        /// </remarks>
        public virtual Stream InputStream
        {
            get { return null; }
        }

        /// <summary>
        /// Returns a stream to put.
        /// </summary>
        /// <returns>A stream.</returns>
        /// <remarks>
        /// Overwrite this property if you want to upload binary data with your request. It is required to
        /// specify the RequestMethod.PutStream as request method. 
        /// </remarks>
        public virtual Stream OutputStream
        {
            get { return null; }
        }

        #endregion
    }
}
