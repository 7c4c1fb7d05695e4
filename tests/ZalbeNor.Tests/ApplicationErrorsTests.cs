/*
 * Checks that ApplicationErrors.GetErrorCodeText maps each port and USB error state to its code,
 * and gives an empty string for NoError, Successful and a state cast from 99.
 */
using Xunit;

namespace ZalbeNor.Tests
{
    public class ApplicationErrorsTests
    {
        // The codes the window shows in its status and result boxes.
        [Theory]
        [InlineData(ErrorState.PortNotOpenedError, "COM-01")]
        [InlineData(ErrorState.PortCommunicationError, "COM-02")]
        [InlineData(ErrorState.USBCommandFailureError, "USB-01")]
        [InlineData(ErrorState.NoError, "")]
        [InlineData(ErrorState.Successful, "")]
        [InlineData((ErrorState)99, "")]
        public void GetErrorCodeText_GivesTheCodeShownForEachState(ErrorState error, string expected)
        {
            // Each InlineData row runs this once, and Assert.Equal compares strings ordinally, so
            // case and hyphens must match exactly.
            Assert.Equal(expected, ApplicationErrors.GetErrorCodeText(error));
        }
    }
}
