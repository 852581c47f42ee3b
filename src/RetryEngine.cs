using System;
using System.Threading;

namespace LotusNotesAgent
{
    public static class RetryEngine
    {
        /// <summary>
        /// Retries are capped at 5, so the action runs at most six times, and the last failure is
        /// rethrown. With numRetries 5, the waits grow from 5–14 s after the first failure to 25–34
        /// s before the final attempt.
        /// </summary>
        public static TOut RetryAction<TOut>(Func<TOut> action, int numRetries, string category)
        {
            if (numRetries > 5) numRetries = 5;
            if (action == null) throw new ArgumentNullException("action");
            do
            {
                try
                {
                    return action(); // success!
                }
                catch (Exception) 
                {
                    if (numRetries <= 0) throw;
                    Thread.Sleep(((6 - numRetries) * 5 + new Random().Next(10)) * 1000);
                }
            } while (numRetries-- > 0);

            // If we weren't able to execute the action and we've already
            // rethrown the exception, then
            // this code only executes if the exception was caught on the
            // last attempt but didn't rethrow.
            // In this case, return the default value. 
            return default(TOut);
        }
    }
}
