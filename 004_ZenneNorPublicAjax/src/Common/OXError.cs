/*
 * The error part of a server answer: the error text (which may hold %s-style placeholders for the
 * error parameters), its parameters, the error code such as "SES-0203" and a longer description.
 * Every response derives from it (see BaseResponse.HasErrors); Drive actions carry one of their own.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Common
{
    /// <summary>
    /// An error sent by the server.
    /// </summary>
    public class OXError
    {
        /// <summary>
        /// The error text; empty when there is no error.
        /// </summary>
        [JsonName("error")]
        public string Error { get; set; }

        /// <summary>
        /// The values for the placeholders in <see cref="Error"/>.
        /// </summary>
        [JsonName("error_params")]
        public object[] ErrorParams { get; set; }

        /// <summary>
        /// The error code, e.g. "SES-0203".
        /// </summary>
        [JsonName("code")]
        public string Code { get; set; }

        /// <summary>
        /// A longer description of the error.
        /// </summary>
        [JsonName("error_desc")]
        public string ErrorDesc { get; set; }

        /// <summary>
        /// Returns a readable message: the error text with its parameters filled in, else the
        /// description, else the code.
        /// </summary>
        public string GetErrorMessage()
        {
            if (String.IsNullOrEmpty(Error))
                return !String.IsNullOrEmpty(ErrorDesc) ? ErrorDesc : Code;

            int next = 0;
            // %s, %d and the positional %1$s forms; "%%" stands for a percent sign.
            return Regex.Replace(Error, @"%(?:(\d+)\$)?([sdf%])", match =>
            {
                if (match.Groups[2].Value == "%")
                    return "%";
                int index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : next++;
                if (ErrorParams == null || index < 0 || index >= ErrorParams.Length)
                    return match.Value;
                return Convert.ToString(ErrorParams[index], CultureInfo.InvariantCulture);
            });
        }
    }
}
