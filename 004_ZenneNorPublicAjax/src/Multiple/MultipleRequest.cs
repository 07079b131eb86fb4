/*
 * Sends several requests in one round trip. Each added request becomes one entry of a JSON array:
 * its module (the path after "/ajax/"), its action and URL parameters as members, and its put body
 * as "data". The server answers with an array holding one result object per entry, in order:
 * {"data":...} or {"error":...,"code":...}. With continue set the server runs the remaining
 * entries after one fails.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Multiple
{
    public class MultipleRequest : BaseRequest<MultipleResponse>
    {
        private readonly List<Dictionary<string, object>> entries = new List<Dictionary<string, object>>();

        /// <summary>
        /// True to run the remaining requests after one fails.
        /// </summary>
        public bool Continue { get; set; }

        public MultipleRequest(bool continueOnError)
        {
            Continue = continueOnError;
        }

        /// <summary>
        /// Adds a request to the batch.
        /// </summary>
        public void Add<TResponse>(BaseRequest<TResponse> request) where TResponse : BaseResponse, new()
        {
            Dictionary<string, object> entry = new Dictionary<string, object>();

            string url = request.RelativeURL;
            int query = url.IndexOf('?');
            string path = query < 0 ? url : url.Substring(0, query);
            const string prefix = "/ajax/";
            entry["module"] = path.StartsWith(prefix, StringComparison.Ordinal) ? path.Substring(prefix.Length) : path.TrimStart('/');

            if (query >= 0)
            {
                foreach (string pair in url.Substring(query + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                        entry[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1));
                }
            }

            List<Parameter> parameters = request.URLParameters;
            if (parameters != null)
            {
                foreach (Parameter parameter in parameters)
                {
                    if (parameter.Value != null)
                        entry[parameter.Name] = parameter.Value;
                }
            }

            string body = request.PutData;
            if (body != null)
            {
                entry["data"] = JsonReader.Deserialize<object>(body);
            }

            entries.Add(entry);
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/multiple"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("continue", Continue ? "true" : "false"));
                return parameters;
            }
        }

        public override string PutData
        {
            get { return JsonWriter.Serialize(entries.ToArray()); }
        }
    }

    public class MultipleResponse : BaseResponse
    {
        /// <summary>
        /// One result object per request of the batch, in order; empty when the answer holds none.
        /// </summary>
        /// <remarks>
        /// The answer is a JSON array, which the executor does not read into the response, so it is
        /// read here from <see cref="BaseResponse.ResponseString"/>.
        /// </remarks>
        [JsonIgnore]
        public IEnumerable<Dictionary<string, object>> ResponseData
        {
            get
            {
                string text = ResponseString == null ? null : ResponseString.Trim();
                if (string.IsNullOrEmpty(text) || !text.StartsWith("[", StringComparison.Ordinal))
                    return new Dictionary<string, object>[0];

                Dictionary<string, object>[] results = JsonReader.Deserialize<Dictionary<string, object>[]>(text);
                return results ?? new Dictionary<string, object>[0];
            }
        }
    }
}
