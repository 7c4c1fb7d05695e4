using System;
using System.ComponentModel;
using System.Linq;
using System.IO.Ports;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalbeNor;

namespace ZalbeNor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly string DefaultPortText = "Please select a port.";
        private static readonly string ElratroModel3150Identifier = "Elratro Model 3150";

        private static byte[] ClearMemoryCommand = { 0x4d, 0x43, 0x4c, 0x21, 0x0d, 0x0a}; // MCL! \r\n
        private static byte AckResponse = 0x06;     // ACK

        private SerialPort serialPort = null;
        
        // Enum to encapsulate the state of the application
        // None                         Non-state to reset view to default on load.
        // PortManipulation             Port manipulation: Port status, open, and close.
        // ClearDeviceMemory            Command the device to clear all memory.
        private enum ApplicationState
        {
            None,
            PortManipulation,
            ClearDeviceMemory
        }

        private ApplicationState state;

        public MainWindow()
        {
            InitializeComponent();
            // Runs before serialPort is created. The None state only touches controls, so it does
            // not depend on the port.
            HandleStateChange(ApplicationState.None, ErrorState.NoError);

            serialPort = new SerialPort
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One
            };

            // DataReceived is raised on a worker thread, not the UI thread.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            PopulatePorts();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Close is attempted whether or not the port was ever opened. Any exception is ignored
            // so that closing the window is not blocked.
            try
            {
                serialPort.Close();
            }
            catch (Exception)
            {
                // Nothing to do. Port never opened.
            }
        }

        // Populates ports that are available on the system.
        private void PopulatePorts()
        {
            // As new ports are available, add them to the list for them to be selected.
            ComPortComboBox.Items.Clear();
            // The placeholder is always at index 0. Only ports whose caption holds the model
            // identifier follow it.
            ComPortComboBox.Items.Add(DefaultPortText);

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
            {
                var portnames = SerialPort.GetPortNames();
                var portDescriptions = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["Caption"].ToString());

                // Each system port name is paired with the first WMI caption that holds it in
                // brackets, for example "COM3" with "... (COM3)", so "COM1" pairs only with a
                // caption holding "(COM1)", never "(COM12)". A name with no caption becomes "COM3 -
                // ", which the identifier filter below drops.
                var portList = portnames.Select(n => n + " - " + portDescriptions.FirstOrDefault(s => s.Contains("(" + n + ")"))).ToList();

                foreach (string item in portList)
                {
                    if (item.Contains(ElratroModel3150Identifier))
                    {
                        // Found a valid port for the model unit.
                        ComPortComboBox.Items.Add(item);
                    }
                }
            }

            // Selecting the placeholder raises SelectionChanged, which closes any open port and
            // leaves the clear button disabled.
            ComPortComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles a state change in the application
        /// </summary>
        /// <param name="newState">The new state of the application.</param>
        /// <param name="error">An error state. Blank if there is no error.</param>
        private void HandleStateChange(ApplicationState newState, ErrorState error)
        {
            // The view is reset before each state is applied, so every state starts from blank,
            // white fields with the clear button disabled.
            state = newState;
            ResetViewState();

            switch (newState)
            {
                case ApplicationState.None:
                    // No required action. View has been reset to default values.
                    break;
                case ApplicationState.PortManipulation:
                    if (error == ErrorState.PortNotOpenedError)
                    {
                        // Port did not open
                        ComPortStatusTextBox.Text = ApplicationErrors.GetErrorCodeText(error);
                        ComPortStatusTextBox.Background = Brushes.Red;
                    }
                    else if (error == ErrorState.Successful)
                    {
                        // Port was opened successfully
                        ComPortStatusTextBox.Background = Brushes.LimeGreen;

                        // This is the only place that enables the clear button, so it is usable
                        // only right after a successful open. Any later state change disables it
                        // again.
                        ClearDeviceMemoryCommandButton.IsEnabled = true;
                    }

                    break;

                case ApplicationState.ClearDeviceMemory:

                    if (error == ErrorState.PortNotOpenedError ||
                        error == ErrorState.USBCommandFailureError)
                    {
                        // The command did not work. The port box is green only if the port is
                        // still open, and red if it is not.
                        ComPortStatusTextBox.Background = (error == ErrorState.PortNotOpenedError) ? Brushes.Red : Brushes.LimeGreen;
                        ClearDeviceMemoryResultTextBox.Text = ApplicationErrors.GetErrorCodeText(error);
                        ClearDeviceMemoryResultTextBox.Background = Brushes.Red;
                    }
                    else if (error == ErrorState.Successful)
                    {
                        // The operation is successful.
                        ClearDeviceMemoryResultTextBox.Background = Brushes.LimeGreen;

                        // Repopulate the ports since there is a possibility that the unit might not show up after being cleared.
                        PopulatePorts();
                    }
                    break;
            }
        }

        // Resets all the fields that require a refresh.
        private void ResetViewState()
        {
            ComPortStatusTextBox.Text = string.Empty;
            ComPortStatusTextBox.Background = Brushes.White;

            ClearDeviceMemoryCommandButton.IsEnabled = false;
            ClearDeviceMemoryResultTextBox.Text = string.Empty;
            ClearDeviceMemoryResultTextBox.Background = Brushes.White;
        }

        // Writes the command over serial communication
        private void WriteSerialBytes(Byte[] command)
        {
            if (!serialPort.IsOpen)
            {
                // Reported under ClearDeviceMemory so the code appears in the result box, while
                // the port box is drawn red.
                HandleStateChange(ApplicationState.ClearDeviceMemory, ErrorState.PortNotOpenedError);
                return;
            }

            try
            {
                serialPort.Write(ClearMemoryCommand, 0, ClearMemoryCommand.Length);
            }
            catch (Exception)
            {
                // Unable to write bytes to the specified byte array.
                HandleStateChange(ApplicationState.ClearDeviceMemory, ErrorState.USBCommandFailureError);
            }
        }

        /// <summary>
        /// Handles selection change of the COM port for the serial port.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void PortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The port is closed before PortName is reassigned, because SerialPort does not
                // allow changing the name while it is open.
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }

                // Index 0 is the placeholder text, so selecting it only closes the port.
                if ((sender as ComboBox).SelectedIndex > 0)
                {
                    string portName = "";
                    string port = (sender as ComboBox).SelectedItem.ToString();

                    // Takes everything before the first space. "COM3 - Elratro Model 3150 (COM3)"
                    // gives "COM3". This relies on the "name - caption" format built in
                    // PopulatePorts.
                    for (int i = 0; i < port.Length; i++)
                    {
                        if (port[i].Equals(' '))
                        {
                             break;
                        }

                        portName += port[i].ToString();
                    }

                    if (portName.Contains("COM"))
                    {
                        serialPort.PortName = portName;
                        serialPort.Open();
                        // Drops bytes received before this point, so the next DataReceived sees
                        // only the reply to a command.
                        serialPort.DiscardInBuffer();

                        HandleStateChange(ApplicationState.PortManipulation, ErrorState.Successful);
                    }
                    else
                    {
                        HandleStateChange(ApplicationState.PortManipulation, ErrorState.PortNotOpenedError);
                    }
                }
            }
            catch (Exception)
            {
                HandleStateChange(ApplicationState.PortManipulation, ErrorState.PortNotOpenedError);
            }
        }

        // Serial port has received data
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var values = new Byte[serialPort.BytesToRead];
            bool readSuccess = false;

            try
            {
                serialPort.Read(values, 0, values.Length);
                // If no bytes were waiting, the array is empty and this index throws. The catch
                // then leaves readSuccess false, so the result is shown as a command failure. Only
                // the first byte is checked; any later bytes are ignored.
                if (values[0].Equals(AckResponse))
                {
                    readSuccess = true;
                }
            }
            catch (Exception)
            {
                // Nothing to do. Port did not work correctly or no data was available.
            }

            // Serial port is on a separate thread, ensure the stage is changed on the main thread.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // On success, PopulatePorts resets the selection to the placeholder. That raises
                // SelectionChanged, which closes the port.
                HandleStateChange(ApplicationState.ClearDeviceMemory, (readSuccess ? ErrorState.Successful : ErrorState.USBCommandFailureError));
            }));
        }

        // Clear memory button is presssed
        private void USBClearMemoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the previous result and disables the button before the write. The outcome
            // arrives later through DataReceived or through an error state.
            HandleStateChange(ApplicationState.ClearDeviceMemory, ErrorState.NoError);
            WriteSerialBytes(ClearMemoryCommand);
        }

        // Scan again button is pressed
        private void ScanPortsButton_Click(object sender, RoutedEventArgs e)
        {
            PopulatePorts();
            HandleStateChange(ApplicationState.None, ErrorState.NoError);
        }
    }
}
