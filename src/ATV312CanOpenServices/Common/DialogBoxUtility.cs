/*
 * Holds two nested enums, one naming the outcomes a dialog box can report and one naming its
 * button combinations. The static class has no members of its own.
 */
using System.Windows.Forms;

namespace ATV312CanOpenServices.Common
{
    public static class DialogBoxUtility
    {
        public enum DialogBoxResult
        {
            Cancel,
            Continue,
            IgnoreOrOK,
            Help,
        };

        public enum DialogBoxStyle
        {
            OK,
            OKHelp,
            IgnoreCancel,
            IgnoreCancelHelp,
            ContinueIgnoreCancel,
            ContinueIgnoreCancelHelp
        }

    }
}
