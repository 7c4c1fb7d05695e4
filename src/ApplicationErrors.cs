/*
 * Turns error states into short code strings for display, such as "COM-01" for a port that did not
 * open. Only the three failure states have a code; every other state gets empty text.
 */
namespace ZalbeNor
{
    public enum ErrorState
    {
        /// <summary>
        /// NoError is pinned to 0, so an uninitialized ErrorState reads as no error.
        /// </summary>
        NoError = 0,
        Successful,             // Some operation completed successfully
        PortNotOpenedError,
        PortCommunicationError,
        USBCommandFailureError
    }

    public class ApplicationErrors
    {
        private static readonly string ErrorCodeTextEmpty = "";
        private static readonly string ErrorCodeTextPortNotOpened = "COM-01";
        private static readonly string ErrorCodeTextPortCommunication = "COM-02";
        private static readonly string ErrorCodeTextUSBCommandFailure = "USB-01";

        /// <summary>
        /// Successful and any value outside the enum also reach the default branch, so callers can
        /// show the result without checking the state first.
        /// </summary>
        public static string GetErrorCodeText(ErrorState error)
        {
            switch (error)
            {
                case ErrorState.PortNotOpenedError:
                    return ErrorCodeTextPortNotOpened;
                case ErrorState.PortCommunicationError:
                    return ErrorCodeTextPortCommunication;
                case ErrorState.USBCommandFailureError:
                    return ErrorCodeTextUSBCommandFailure;
                case ErrorState.NoError:    // Intentional fallthrough
                default:
                    return ErrorCodeTextEmpty;
            }
        }
    }
}
