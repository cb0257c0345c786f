/*
 * Builds socket replies made of a name, a status string and arbitrary data. The status is the name
 * of a ResponseStatus member. Errors carry a dictionary holding a message and a numeric code as
 * their data.
 */
using System.Collections.Generic;

namespace Pridanor.Agent.Models
{
    public enum ResponseStatus
    {
        received,
        update,
        done,
        error
    }

    public class SocketResponse
    {
        public string name { get; set; }
        /// <summary>
        /// The setter is private, so status is set only through Create, for example "done".
        /// </summary>
        public string status { get; private set; }
        public object data { get; set; }

        public static SocketResponse Create(string name, ResponseStatus status = ResponseStatus.received, object data = null)
        {
            return new SocketResponse { name = name, status = status.ToString(), data = data };
        }

        /// <summary>
        /// For example, CreateError("x", "bad", 3) gives status "error" and data {message: "bad",
        /// code: 3}.
        /// </summary>
        public static SocketResponse CreateError(string name, string message, int code)
        {
            Dictionary<string, object> error = new Dictionary<string, object>();
            error.Add("message", message);
            error.Add("code", code);

            return Create(name, ResponseStatus.error, error);
        }
    }
}
