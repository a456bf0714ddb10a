using System.Collections.Generic;
using System.Linq;

namespace GameCore {
    public static partial class VarUtil {
        extension(Var<double> va) {
            public double getFinalDouble => va?.value ?? 0;
        }

        extension(Var<GroupedStringList> va) {
            // a copy of the groups that the caller may change
            public List<GroupedStringList.Group> cloneForEditing => va?.value?.GetGroups().ToList();

            // each id of the list converted
            public List<T> ConvertAll<T>(System.Func<string, T> convert) => va?.value?.Select(x => convert(x.key)).ToList();
        }
    }
}
