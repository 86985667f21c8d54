/*
 * Pairs the parsed Hashtable of an API response with the raw text it came from.
 */
using System.Collections;

namespace Sy
{
    public class SyApiResult
    {
        public SyApiResult(Hashtable result, string rawResult)
        {
            this.Result = result;
            this.RawResult = rawResult;
        }

        public Hashtable Result { get; protected set; }
        public string RawResult { get; protected set; }
    }
}
