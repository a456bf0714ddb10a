using System;

namespace GameCore {
    public class NetCallResult {
        public static readonly NetCallResult Success = new NetCallResult();

        public static implicit operator NetCallResult(Exception ex) => new NetCallResult();
    }
}
