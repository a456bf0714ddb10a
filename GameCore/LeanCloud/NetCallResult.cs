using LeanCloud;

namespace GameCore {
    public class NetCallResult {
        public static readonly NetCallResult Success = new NetCallResult();

        public static implicit operator NetCallResult(LCException ex) => new NetCallResult();
    }
}
