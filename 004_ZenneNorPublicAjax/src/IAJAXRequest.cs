/*
 * Describes a request to the web interface that returns a typed response, either synchronously or
 * through the Begin/End asynchronous pattern, optionally run by a given Executor. Each request
 * exposes its method, relative URL, query and form parameters, and a body given as post data, put
 * text or streams.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenneNor.Public.Ajax
{
    public enum RequestMethod {
        Get,
        Post,
        Put,
        GetData,
        GetStream,
        PutStream
    }

    public interface IAJAXRequest<TResponse> where TResponse : IAJAXResponse
    {
        TResponse GetResponse();

        TResponse GetResponse(Executor executor);

        IAsyncResult BeginGetResponse(AsyncCallback callback, object state);

        IAsyncResult BeginGetResponse(Executor executor, AsyncCallback callback, object state);

        /// <summary>
        /// Takes the IAsyncResult returned by one of the BeginGetResponse overloads, as the
        /// asynchronous pattern requires.
        /// </summary>
        TResponse EndGetResponse(IAsyncResult result);

        RequestMethod Method
        {
            get;
        }

        string RelativeURL
        {
            get;
        }

        List<Parameter> URLParameters { 
            get;
        }

        List<Parameter> PostParameters {
            get;
        }

        PostData PostData
        {
            get;
        }

        String PutData
        {
            get;
        }

        Stream InputStream
        {
            get;
        }

        Stream OutputStream
        {
            get;
        }
    }
}
