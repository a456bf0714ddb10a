using System.Collections.Generic;

namespace GameCore
{
    public class UITextGroup : AgsBehaviour
    {
        public void Set(IEnumerable<string> texts) { }

        public void Clear() { }
    }
}
