using LeanCloud;

namespace GameCore {
    public class NetCallResult {
        public static readonly NetCallResult Success = new NetCallResult();

        public int errorCode;
        public string message;

        public static implicit operator NetCallResult(LCException ex) => new NetCallResult { errorCode = ex.Code, message = ex.Message };
    }
}
