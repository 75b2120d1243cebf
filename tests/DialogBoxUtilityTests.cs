/*
 * Checks that the default value of DialogBoxResult, before any assignment, is Cancel.
 */
using ATV312CanOpenServices.Common;
using Xunit;

namespace Tests
{
    public class DialogBoxUtilityTests
    {
        [Fact]
        public void DefaultResultIsCancel()
        {
            Assert.Equal(DialogBoxUtility.DialogBoxResult.Cancel, default(DialogBoxUtility.DialogBoxResult));
        }
    }
}
