/*
 * Carries a request's Result together with the exceptions met while producing it, which
 * GetErrorsString joins with one message per line; errors are only ever added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelriVio.Client.IHelpers.Networking
{
    public interface IOperationResult<T>
    {
        T Result { get; set; }
        void EnqueueError(Exception error);
        string GetErrorsString();
    }

    /// <summary>
    /// A request's result with the errors met on the way.
    /// </summary>
    public class OperationResult<T> : IOperationResult<T>
    {
        readonly List<Exception> errors = new List<Exception>();

        public T Result { get; set; }

        public void EnqueueError(Exception error)
        {
            errors.Add(error);
        }

        public string GetErrorsString()
        {
            // With no errors this gives an empty string; two errors "timeout" and "bad reply" come
            // out on two lines.
            return string.Join(Environment.NewLine, errors.Select(x => x.Message));
        }
    }

    public class RepeatableTaskIsNotFinishedYetException : Exception
    {
    }
}
