/*
 * Holds the settings needed to open a serial port: name, baud rate, data bits, parity and stop
 * bits. One constructor takes typed values with defaults of 115200 baud, 8 data bits, no parity
 * and one stop bit. The other parses strings and falls back to those same defaults field by field.
 */
using System;
using System.IO.Ports;

namespace serialport
{
    public struct SerialPortTag
    {
        public string port_name;
        public int baudrate;
        public int data_bits;
        public Parity parity;
        public StopBits stop_bits;
        public SerialPortTag(string portName, int baud=115200, int d_bits=8, Parity p=Parity.None, StopBits s_bits=StopBits.One)
        {
            port_name = portName;
            baudrate = baud;
            data_bits = d_bits;
            parity = p;
            stop_bits = s_bits;
        }
        public SerialPortTag(string portName, string baudrate_str, string data_bit_str, string parity_str, string stop_bit_str)
        {
            port_name = portName;
            // Each field is parsed on its own, so a bad baud string still leaves valid data bits,
            // parity or stop bits in place.
            if (Int32.TryParse(baudrate_str, out int temp))
            {
                baudrate = temp;
            }
            else
            {
                baudrate = 115200;
            }

            if(Int32.TryParse(data_bit_str, out int temp2))
            {
                data_bits = temp2;
            }
            else
            {
                data_bits = 8;
            }

            // Parity and stop bits are parsed from enum member names such as "Even" or "One", or
            // from their numeric values.
            if (Enum.TryParse(parity_str, out Parity p))
            {
                parity = p;
            }
            else
            {
                parity = Parity.None;
            }

            if (Enum.TryParse(stop_bit_str, out StopBits s_bits))
            {
                stop_bits = s_bits;
            }
            else
            {
                stop_bits = StopBits.One;
            }
        }
    }
}
