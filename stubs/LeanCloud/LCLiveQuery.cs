// Stand-in for LeanCloud (the LeanCloud storage client): LCException, and LCLiveQuery (LeanCloud.LiveQuery), the
// subscription that LCQuery<T>.Subscribe() returns; no code listens to its events, and no server pushes any.
using System;

namespace LeanCloud
{
    public class LCException : Exception
    {
        public int Code { get; }

        public LCException(int code, string message) : base(message)
        {
            Code = code;
        }
    }
}

namespace LeanCloud.LiveQuery
{
    public class LCLiveQuery
    {
        internal LCLiveQuery() { }
    }
}
