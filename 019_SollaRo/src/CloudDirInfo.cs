/*
 * Declares an empty class whose only content is its NotifyProperty base.
 */
using Com.Zenvelin.Constant;

namespace SollaRo {
    public class CloudDirInfo : Com.Zenvelin.NotifyProperty {
    }
}
