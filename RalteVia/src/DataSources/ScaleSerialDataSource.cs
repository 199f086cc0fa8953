using System;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows;

namespace RalteVia.DataSources
{
    /// <summary>
    /// A scale on a serial port. Parameter1 is the port (COM1), Parameter2 the baud rate (9600, 8-N-1),
    /// Parameter3 the request sent (W, followed by a carriage return), and Parameter4 "TRUE" makes the
    /// main window poll the scale. The scale answers with a line whose first number is the weight
    /// (see the README).
    /// </summary>
    public class ScaleSerialDataSource : INotifyPropertyChanged
    {
        private readonly string _portName;
        private readonly int _baudRate;
        private readonly string _request;
        private SerialPort _port;

        public string Name { get; set; }
        public string DataSourceFileName { get; set; }
        public string Parameters4 { get; private set; }
        public double Weight { get; private set; }

        public event RoutedEventHandler WeightChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ScaleSerialDataSource(string Parameter1, string Parameter2, string Parameter3, string Parameter4)
        {
            _portName = Parameter1;
            if (!int.TryParse(Parameter2, out _baudRate))
                _baudRate = 9600;
            _request = string.IsNullOrEmpty(Parameter3) ? "W" : Parameter3;
            Parameters4 = Parameter4;
        }

        /// <summary>
        /// Asks the scale for the weight and waits briefly for its answer (on the calling thread).
        /// Raises WeightChanged when the weight differs. A scale that does not answer leaves the weight
        /// as it was; nothing is thrown.
        /// </summary>
        public void RefreshScale()
        {
            try
            {
                if (_port == null)
                    _port = new SerialPort(_portName, _baudRate, Parity.None, 8, StopBits.One) { ReadTimeout = 250, WriteTimeout = 250, NewLine = "\r" };
                if (!_port.IsOpen)
                    _port.Open();
                _port.DiscardInBuffer();
                _port.Write(_request + "\r");
                Match m = Regex.Match(_port.ReadLine(), @"-?\d+(\.\d+)?");
                if (!m.Success)
                    return;
                double weight = double.Parse(m.Value, CultureInfo.InvariantCulture);
                if (weight == Weight)
                    return;
                Weight = weight;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Weight"));
                WeightChanged?.Invoke(this, new RoutedEventArgs());
            }
            catch (Exception)
            {
                // No scale, a closed port or no answer in time: try again on the next refresh.
                if (_port != null && _port.IsOpen)
                    _port.Close();
            }
        }
    }
}
